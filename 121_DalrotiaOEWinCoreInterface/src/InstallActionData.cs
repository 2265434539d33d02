/*
 * JSON data contract for one install action: its type, serialized as "type", and its extension
 * install options, serialized as "installOptions". It overrides equality so that instances can be
 * compared and used as hash keys.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Dalrotia.OE.WinCore.Interface
{
    [DataContract]
    public class InstallActionData
    {
        [DataMember(Name = "type")]
        public InstallActionType Type { get; set; }

        [DataMember(Name = "installOptions")]
        public List<ExtensionInstallOption> InstallOptions { get; set; }

        /// <summary>
        /// InstallOptions is compared with object.Equals, so two lists count as equal only if they
        /// are the same list instance or both are null.
        /// </summary>
        protected bool Equals(InstallActionData other)
        {
            return Type == other.Type && Equals(InstallOptions, other.InstallOptions);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                // The unchecked block lets the multiply wrap on overflow instead of throwing. For
                // example, a Type value of 2 with null options hashes to 794 ^ 0 = 794.
                return ((int) Type*397) ^ (InstallOptions != null ? InstallOptions.GetHashCode() : 0);
            }
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            if (ReferenceEquals(this, obj)) return true;
            // The runtime types must match exactly, so a derived instance is never equal to a base
            // instance.
            if (obj.GetType() != GetType()) return false;
            return Equals((InstallActionData) obj);
        }
    }
}
