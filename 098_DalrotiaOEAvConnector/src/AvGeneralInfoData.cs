/*
 * Assembles general product information into a data contract serialized with short keys: the
 * signature data's last update and version, the product version, the license type and the product
 * id. When no info object is supplied, the three text fields fall back to a fixed placeholder
 * instead of staying null.
 */
using Dalrotia.OE.AvConnector.Interface;
using Dalrotia.OE.WinCore.Extensions;
using System.Runtime.Serialization;

namespace Dalrotia.OE.AvConnector
{
    [DataContract]
    public class AvGeneralInfoData
    {
        private const string UnknownString = "Unknown";

        public AvGeneralInfoData(AVGeneralInfo generalInfo, LicenseType licenseType, int productId)
        {
            if (null == generalInfo)
            {
                VDFLastUpdate = UnknownString;
                VDFVersion = UnknownString;
                AVProductVersion = UnknownString;
            }
            else
            {
                // The update timestamp is turned into a string by the ToUnixTimeStampString
                // extension, so the serialized "vdate" is text, not a date value.
                VDFLastUpdate = generalInfo.VDFLastUpdate.ToUnixTimeStampString();
                VDFVersion = generalInfo.VDFVersion;
                AVProductVersion = generalInfo.ProductVersion;
            }
            // Product id and license type are taken from the arguments on both branches, even when
            // the info object is null.
            AvProductID = productId;
            LicenseType = licenseType;
        }

        [DataMember(Name = "vdate")]
        public string VDFLastUpdate { get; set; }

        [DataMember(Name = "vver")]
        public string VDFVersion { get; set; }

        [DataMember(Name = "lictype")]
        public LicenseType LicenseType { get; set; }

        [DataMember(Name = "pver")]
        public string AVProductVersion { get; set; }

        [DataMember(Name = "prodid")]
        public int AvProductID { get; set; }
    }
}
