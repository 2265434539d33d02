// The AV product's general facts the native plug-in and AvStatusReporter hand on (first
// commit lacks the class).
using System;

namespace Dalrotia.OE.AvConnector.Interface
{
    public class AVGeneralInfo
    {
        public AVGeneralInfo(DateTime vdfLastUpdate, string vdfVersion, string productVersion)
        {
            VDFLastUpdate = vdfLastUpdate;
            VDFVersion = vdfVersion;
            ProductVersion = productVersion;
        }

        /// <summary>When the virus definition file was built.</summary>
        public DateTime VDFLastUpdate { get; private set; }

        public string VDFVersion { get; private set; }

        public string ProductVersion { get; private set; }
    }
}
