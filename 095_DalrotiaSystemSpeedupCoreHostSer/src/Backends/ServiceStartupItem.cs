/*
 * Holds a service startup entry identified by ItemName, plus a shadow-copy flag that
 * StartupItemBase maps to attribute value 2. Equality and the hash use ItemName alone,
 * case-sensitively, and both throw when this item's ItemName is null.
 */
using Dalrotia.SystemSpeedup.Core.Services.Interface;

namespace Dalrotia.SystemSpeedup.Core.Host.Services.Backends
{
    public class ServiceStartupItem : StartupItemBase, IServiceStartupItem
    {
        public bool IsShadowCopyProtected { get; set; }
        public string ItemName { get; set; }

        public override int GetHashCode()
        {
            return ItemName.GetHashCode();
        }

        public override bool Equals(object obj)
        {
            if (!(obj is ServiceStartupItem item))
            {
                return false;
            }

            return ItemName.Equals(item.ItemName);
        }
    }
}
