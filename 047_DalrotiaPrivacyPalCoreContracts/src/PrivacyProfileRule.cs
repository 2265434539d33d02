/*
 * One privacy rule with id, category, sub-category, flags, option id and OS versions; as a
 * DefaultArgs it also carries Message fields.
 */
using System;

namespace Dalrotia.PrivacyPal.Core.Contracts
{
    [System.Serializable()]
    public class PrivacyProfileRule : DefaultArgs
    {
        public Int32 Id { get; set; }
        public PrivacyProfileCategory Category { get; set; }
        public String SubCategory { get; set; }
        public Boolean IsEnabled { get; set; }
        public Boolean IsSafe { get; set; }
        public String CommonOptionId { get; set; }
        public String OsVersions { get; set; }
    }
}
