/*
 * Contract for storing bundled products: list all, remove one by service identifier, or add one
 * with its download, license, launch and deployment settings.
 */
using System.Collections.Generic;
using Dalrotia.OE.WinCore.Interface;

namespace Dalrotia.OE.ServiceHost
{
    public interface IBundledProductsStorage
    {
        List<BundledProduct> GetBundledProducts();
        void RemoveBundledProduct(string serviceIdentifier);
        /// <summary>
        /// processStartBehavior is nullable here, so a product can be added without one.
        /// </summary>
        void AddBundledProduct(string serviceIdentifier, string downloadUrl, string base64LicenseKey, string email,
                               string commandLine, ProcessStartBehavior? processStartBehavior,
                               List<ReturnCodeAction> returnCodeActions, List<BrowserDeploymentInfo> data,
                               bool forceDeployment, string uniqueServiceId, string bundleId, string productAcronym);
    }
}
