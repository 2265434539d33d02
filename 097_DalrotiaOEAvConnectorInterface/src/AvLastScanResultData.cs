using System.Runtime.Serialization;


namespace Dalrotia.OE.AvConnector.Interface
{
    /// <summary>
    /// The av last scan result data
    /// </summary>
    [DataContract]
    public class AvLastScanResultData : System.ICloneable
    {
        /// <summary>
        /// No parameterless constructor, so deserializers that need one cannot create this type.
        /// </summary>
        public AvLastScanResultData(long date, AvScanResultData scanResult)
        {
            Date = date;
            ScanResult = scanResult;
        }

        /// <summary>
        /// Last scan result date.
        /// </summary>
        [DataMember(Name = "date")]
        public long Date { get; set; }

        /// <summary>
        /// The last scan result.
        /// </summary>
        [DataMember(Name = "res")]
        public AvScanResultData ScanResult { get; set; }

        /// <summary>
        /// Clones the current obect.
        /// </summary>
        /// <returns></returns>
        public object Clone()
        {
            // Throws if ScanResult is null.
            return new AvLastScanResultData(Date, ScanResult.Clone() as AvScanResultData);
        }

        /// <summary>
        /// Updates the scan result and returns true is the scan result data has changed.
        /// </summary>
        public bool Update(long timestamp, int errors, int files, int folders, int malware)
        {
            // Change is computed before the writes below; reordering would always report no
            // change.
            bool ret = (Date != timestamp ||
                    ScanResult.Errors != errors ||
                    ScanResult.Files != files ||
                    ScanResult.Folders != folders ||
                    ScanResult.Malware != malware);

            // Mutates the existing ScanResult in place, so a clone sharing it would also change;
            // Clone avoids that by deep copying.
            Date = timestamp;
            ScanResult.Errors = errors;
            ScanResult.Files = files;
            ScanResult.Folders = folders;
            ScanResult.Malware = malware;

            return ret;
        }
    }
}
