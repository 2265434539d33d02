using Dalrotia.SystemSpeedup.Core.Services.Interface;

namespace Dalrotia.SystemSpeedup.Core.Host.Services.Backends
{
    /// <summary>
    /// Equality and the hash cover user name, value and Wow64 flag but not Key.
    /// </summary>
    public class RegistryStartupItem : StartupItemBase, IRegistryStartupItem
    {
        public string Key { get; set; }
        public bool IsWow64 { get; set; }
        public string UserName { get; set; }
        public string Value { get; set; }

        public override int GetHashCode()
        {
            // Throws if UserName or Value is null, so these strings must be set before the
            // item goes into a hashed collection.
            return IsWow64.GetHashCode() ^ UserName.GetHashCode() ^ Value.GetHashCode();
        }

        public override bool Equals(object obj)
        {
            if (!(obj is RegistryStartupItem item))
            {
                return false;
            }

            return UserName.Equals(item.UserName) && Value.Equals(item.Value) && IsWow64 == item.IsWow64;
        }
    }
}
