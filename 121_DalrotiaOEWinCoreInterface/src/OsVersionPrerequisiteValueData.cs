using System.Runtime.Serialization;

namespace Dalrotia.OE.WinCore.Interface
{
    /// <summary>
    /// OS version bounds; a missing bound means no check is made on that side.
    /// </summary>
    [DataContract]
    public class OsVersionPrerequisiteValueData
    {
        /// <summary>
        /// It checks the OS has at least this version.
        /// If there is no minVersion, it is handled as application can work on any OS (no minimum OS check)
        /// </summary>
        [DataMember(Name = "minVersion")]
        public string MinVersion { get; set; }

        /// <summary>
        /// It checks the OS has not bigger version than this.
        /// If there is no maxVersion, it is handled as application can work on latest OS (no maximum OS check)
        /// </summary>
        [DataMember(Name = "maxVersion")]
        public string MaxVersion { get; set; }

        protected bool Equals(OsVersionPrerequisiteValueData other)
        {
            // Ordinal string comparison, so "10.0" and "10.00" count as different.
            return string.Equals(MinVersion, other.MinVersion) && string.Equals(MaxVersion, other.MaxVersion);
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj))
            {
                return false;
            }
            if (ReferenceEquals(this, obj))
            {
                return true;
            }
            // The exact runtime type must match, as in the other value types here.
            if (obj.GetType() != GetType())
            {
                return false;
            }
            return Equals((OsVersionPrerequisiteValueData)obj);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                // Mixes the min hash times 397 with the max hash, so swapping min and max changes
                // the hash.
                return ((MinVersion != null ? MinVersion.GetHashCode() : 0) * 397) ^ (MaxVersion != null ? MaxVersion.GetHashCode() : 0);
            }
        }
    }
}
