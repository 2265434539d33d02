using System.Runtime.Serialization;

namespace Dalrotia.OE.WinCore.Interface
{
    /// <summary>
    /// Services used by the ABS and their versions.
    /// </summary>
    [DataContract]
    public class CheckUpdateServices
    {
        /// <summary>
        /// Every nested section is created up front so a freshly built payload serializes with all
        /// three sections present rather than null.
        /// </summary>
        public CheckUpdateServices()
        {
            this.Antivirus = new CheckUpdateAntivirusService();
            this.Abs = new BrowsersDataList();
            this.SafeSearch = new BrowsersDataList();
        }

        /// <summary>
        /// Antivirus service
        /// </summary>
        [DataMember(Name = "antivirus")]
        public CheckUpdateAntivirusService Antivirus { get; set; }

        /// <summary>
        /// ABS service
        /// </summary>
        [DataMember(Name = "abs")]
        public BrowsersDataList Abs { get; set; }

        /// <summary>
        /// SafeSearch service
        /// </summary>
        [DataMember(Name = "safesearch")]
        public BrowsersDataList SafeSearch { get; set; }
    }
}
