/*
 * Plain data for one stored bundle entry, which BundledProductsStorage reads back from its XML
 * file.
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
        public string UniqueServiceId { get; set; }
        public string ProductAcronym { get; set; }
        public string BundleId { get; set; }
        public bool ForceDeployment { get; set; }

        /// <summary>
        /// Null when the stored entry has no start behavior or its value did not parse.
        /// </summary>
        public ProcessStartBehavior? ProcessStartBehavior { get; set; }
        public List<ReturnCodeAction> ReturnCodeActions { get; set; }
        public List<BrowserDeploymentInfo> BrowserDeploymentInfos { get; set; }
    }
}
