/*
 * Holds one device licence record for data-contract serialization under snake-case member names,
 * and converts the expiration text into a UTC DateTime.
 */
using System;
using System.Runtime.Serialization;

namespace Dalrotia.OE.ServiceHost
{
    [DataContract]
    public class AcpDeviceLicenseAttributeData
    {
        [DataMember(Name = "key")]
        public string Key { get; set; }

        [DataMember(Name = "expiration_date")]
        public string ExpirationDate { get; set; }

        [DataMember(Name = "type")]
        public AcpDeviceLicenseTypeEnum Type { get; set; }

        [DataMember(Name = "subscription")]
        public int Subscription { get; set; }

        /// <summary>
        /// Parses the text by the current culture's rules. Text without an offset is treated as
        /// local time before conversion. Null or unparseable text returns DateTime.MinValue instead
        /// of throwing.
        /// </summary>
        public DateTime GetExpirationDateAsUtc()
        {
            DateTime result;
            if (DateTime.TryParse(ExpirationDate, out result))
            {
                return result.ToUniversalTime();
            }
            return DateTime.MinValue;
        }

        [DataContract]
        public enum AcpDeviceLicenseTypeEnum
        {
            [DataMember(Name = "free")]
            Free = 0,
            [DataMember(Name = "paid")]
            Paid = 1,
            [DataMember(Name = "eval")]
            Eval = 2
        }
    }
}
