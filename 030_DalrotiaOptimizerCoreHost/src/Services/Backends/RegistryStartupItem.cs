/*
 * Holds a startup entry read from a registry value, identified by its key, value text, user name
 * and Wow64 flag.
 */
using Dalrotia.Optimizer.Core.Common.Library;
using Dalrotia.Optimizer.Core.Services.Interface;

namespace Dalrotia.Optimizer.Core.Host.Services.Backends
{
    public class RegistryStartupItem : StartupItemBase, IRegistryStartupItem
    {
        #region IRegistryStartupItem Members

        public string Key
        {
            get;
            set;
        }

        public bool IsWow64
        {
            get;
            set;
        }

        public string UserName
        {
            get;
            set;
        }

        public string Value
        {
            get;
            set;
        }
        #endregion

        /// <summary>
        /// Hashes the same four fields that Equals compares, so equal items always hash alike; Key,
        /// UserName and Value must all be non-null or both methods throw.
        /// </summary>
        public override int GetHashCode()
        {
            return Key.GetHashCode() ^ IsWow64.GetHashCode() ^ UserName.GetHashCode() ^ Value.GetHashCode();
        }

        /// <summary>
        /// String comparisons are ordinal and case-sensitive, so keys that differ only in letter
        /// case are distinct items.
        /// </summary>
        public override bool Equals(object obj)
        {
            RegistryStartupItem sibx = obj as RegistryStartupItem;
            if (null == sibx)
            {
                return false;
            }
            return Key.Equals(sibx.Key) && UserName.Equals(sibx.UserName) && Value.Equals(sibx.Value) && IsWow64 == sibx.IsWow64;
        }
    }
}
