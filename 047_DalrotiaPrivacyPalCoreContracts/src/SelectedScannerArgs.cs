 /*
  * Carries the scanner list passed to GetApplications.
  */
 using System;
using System.Collections.Generic;

namespace Dalrotia.PrivacyPal.Core.Contracts
{
    [Serializable()]
    public class SelectedScannerArgs
        : DefaultArgs
    {
        public List<MasterScannerScanner> Scanners { get; set; }
    }
}
