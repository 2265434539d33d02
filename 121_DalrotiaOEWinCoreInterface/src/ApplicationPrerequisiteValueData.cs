/*
 * Prerequisite data for an application: a minimum app version, install details and an OS version
 * range, each read from its camel-case JSON key. Equality is by value. Equals first requires the
 * exact runtime type, then compares the three strings ordinally and Install through InstallData's
 * own Equals. GetHashCode folds the same four fields, so equal objects hash alike.
 */
using System.Runtime.Serialization;

namespace Dalrotia.OE.WinCore.Interface
{
    [DataContract]
    public class ApplicationPrerequisiteValueData
    {
        /// <summary>
        /// The minimum version of the application that prerequisite is checked against
        /// </summary>
        [DataMember(Name = "minVersion")]
        public string MinVersion { get; set; }

        /// <summary>
        /// Install information
        /// </summary>
        [DataMember(Name = "install")]
        public InstallData Install { get; set; }

        /// <summary>
        /// The minimum os version to install this product on
        /// </summary>
        [DataMember(Name = "minOsVersion")]
        public string MinOsVersion { get; set; }

        /// <summary>
        /// The maximum os version to install this product on
        /// </summary>
        [DataMember(Name = "maxOsVersion")]
        public string MaxOsVersion { get; set; }

        protected bool Equals(ApplicationPrerequisiteValueData other)
        {
            // Object.Equals(Install, other.Install) treats two null installs as equal; otherwise
            // it calls InstallData.Equals, which compares its lists element by element.
            return string.Equals(MinVersion, other.MinVersion) 
                    && Equals(Install, other.Install) 
                    && string.Equals(MinOsVersion, other.MinOsVersion) 
                    && string.Equals(MaxOsVersion, other.MaxOsVersion);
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
            // Requiring an exact type match keeps a derived instance from equaling a base one.
            if (obj.GetType() != GetType())
            {
                return false;
            }
            return Equals((ApplicationPrerequisiteValueData)obj);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                // Each step multiplies by 397 before the XOR, so field order affects the hash;
                // unchecked lets the product wrap on overflow instead of throwing.
                var hashCode = (MinVersion != null ? MinVersion.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ (Install != null ? Install.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ (MinOsVersion != null ? MinOsVersion.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ (MaxOsVersion != null ? MaxOsVersion.GetHashCode() : 0);
                return hashCode;
            }
        }
    }
}
