/*
 * Holds a registry root name, a subkey name and a numeric value; Initialize fills all three and
 * returns the same instance for chaining.
 */
namespace Dalrotia.SystemSpeedup.Core.Common.Library
{
    public class RegKey 
    {
        public uint Value { get; set; }
        public string RootKeyName { get; set; }
        public string SubKeyName { get; set; }

        public RegKey()
        {
            Value = 0;
            RootKeyName = "";
            SubKeyName = "";
        }

        public RegKey Initialize(uint value, string rootKeyName, string subKeyName)
        {
            Value = value;
            RootKeyName = rootKeyName;
            SubKeyName = subKeyName;
            return this;
        }

        /// <summary>
        /// Joins with a backslash only when SubKeyName is non-empty, e.g. "HKEY_CURRENT_USER" and
        /// "Software" give "HKEY_CURRENT_USER\Software".
        /// </summary>
        public override string ToString()
        {
            if (!string.IsNullOrEmpty(SubKeyName))
            {
                return this.RootKeyName + "\\" + this.SubKeyName;
            }

            return this.RootKeyName;
        }
    }
}
