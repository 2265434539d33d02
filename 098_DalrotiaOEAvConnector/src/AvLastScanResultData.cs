/*
 * Pairs an integer date with a set of scan counts, serialized as "date" and "res" inside the
 * "lscan" entry of the status data.
 */
using System.Runtime.Serialization;

namespace Dalrotia.OE.AvConnector
{
    [DataContract]
    public class AvLastScanResultData
    {
        public AvLastScanResultData(int date, AvScanResultData scanResult)
        {
            Date = date;
            ScanResult = scanResult;
        }

        [DataMember(Name = "date")]
        public int Date { get; set; }

        [DataMember(Name = "res")]
        public AvScanResultData ScanResult { get; set; }
    }
}
