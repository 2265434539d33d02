/*
 * Plain data holder for a bundled product: service identifier, download URI, Base64-encoded
 * license key, e-mail, command line parameters, optional start behavior and return-code actions,
 * with no logic.
 */
using System.Collections.Generic;
using Dalrotia.OE.WinCore.Interface;

namespace Dalrotia.OE.ServiceHost
{
    public class BundledProduct
    {
        public string ServiceIdentifier { get; set; }
        public string DownloadUri { get; set; }
        public string Base64EncodedLicenseKey { get; set; }
        public string Email { get; set; }
        public string CommandLineParameters { get; set; }
        public ProcessStartBehavior? ProcessStartBehavior { get; set; }
        public List<ReturnCodeAction> ReturnCodeActions { get; set; }
    }
}
