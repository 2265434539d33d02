/*
 * Holds four integer counts from a scan (files, folders, malware, errors), serialized under
 * two-letter keys.
 */
using System.Runtime.Serialization;

namespace Dalrotia.OE.AvConnector
{
    [DataContract]
    public class AvScanResultData
    {
        /// <summary>
        /// Leaves every count at zero, which is also what the serialized keys carry when nothing is
        /// set.
        /// </summary>
        public AvScanResultData()
        {
        }

        public AvScanResultData(int files, int folders, int malware, int errors)
        {
            Files = files;
            Folders = folders;
            Malware = malware;
            Errors = errors;
        }


        [DataMember(Name = "nf")]
        public int Files { get; set; }

        [DataMember(Name = "nd")]
        public int Folders { get; set; }

        [DataMember(Name = "nm")]
        public int Malware { get; set; }
        
        /// <summary>
        /// The error count is written under the key "nw".
        /// </summary>
        [DataMember(Name = "nw")]
        public int Errors { get; set; }
    }
}
