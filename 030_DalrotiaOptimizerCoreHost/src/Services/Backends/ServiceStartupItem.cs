/*
 * Holds a startup entry that is a Windows service, with a flag for shadow-copy protection; its
 * identity is the service name alone.
 */
using Dalrotia.Optimizer.Core.Common.Library;
using Dalrotia.Optimizer.Core.Services.Interface;

namespace Dalrotia.Optimizer.Core.Host.Services.Backends
{
    public class ServiceStartupItem: StartupItemBase, IServiceStartupItem
    {
        #region IServiceStartupItem Members

        public bool IsShadowCopyProtected
        {
            get;
            set;
        }

        public string ItemName
        {
            get;
            set;
        }
        #endregion

        /// <summary>
        /// Hash and equality use only ItemName, compared ordinally and case-sensitively, so
        /// ItemName must be non-null.
        /// </summary>
        public override int GetHashCode()
        {
            return ItemName.GetHashCode();
        }

        public override bool Equals(object obj)
        {
            ServiceStartupItem other = obj as ServiceStartupItem;
            if (null == other)
            {
                return false;
            }
            return ItemName.Equals(other.ItemName);
        }
    }
}
