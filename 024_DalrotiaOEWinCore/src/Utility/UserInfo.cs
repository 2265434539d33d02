/*
 * Data contract for a user profile that maps snake_case wire keys such as first_name or fb_id onto
 * the properties; the contract name is users.
 */
using System.Runtime.Serialization;

namespace Dalrotia.OE.WinCore.Utility
{
    [DataContract(Name = "users")]
    public class UserInfo
    {
        /// <summary>
        /// The DataMember names fix the wire format, so properties can be renamed freely, but
        /// changing a Name breaks existing data.
        /// </summary>
        [DataMember(Name = "first_name")]
        public string FirstName { get; set; }

        [DataMember(Name = "last_name")]
        public string LastName { get; set; }

        [DataMember(Name = "email")]
        public string Email { get; set; }

        [DataMember(Name = "phone")]
        public string Phone { get; set; }

        [DataMember(Name = "profile_image_large")]
        public string ProfileImageLarge { get; set; }

        [DataMember(Name = "profile_image_small")]
        public string ProfileImageSmall { get; set; }

        [DataMember(Name = "profile_image_medium")]
        public string ProfileImageMedium { get; set; }

        [DataMember(Name = "profile_image_full")]
        public string ProfileImageFull { get; set; }

        [DataMember(Name = "language")]
        public string Language { get; set; }

        [DataMember(Name = "key")]
        public string Key { get; set; }

        [DataMember(Name = "country")]
        public string Country { get; set; }

        /// <summary>
        /// Members absent from the input keep their defaults, so a missing is_new, fb_id,
        /// beta_tester or crm_id reads as false or 0.
        /// </summary>
        [DataMember(Name = "is_new")]
        public bool IsNew { get; set; }

        [DataMember(Name = "optin")]
        public string Optin { get; set; }

        [DataMember(Name = "fb_id")]
        public long FbId { get; set; }

        [DataMember(Name = "state")]
        public string State { get; set; }

        [DataMember(Name = "beta_tester")]
        public int BetaTester { get; set; }

        [DataMember(Name = "status_tfa")]
        public string StatusTfa { get; set; }

        [DataMember(Name = "phone_tfa")]
        public string PhoneTfa { get; set; }

        [DataMember(Name = "crm_id")]
        public int CrmId { get; set; }
    }
}
