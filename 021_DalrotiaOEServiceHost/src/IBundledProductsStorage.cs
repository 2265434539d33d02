/*
 * Stores bundled products, removed by service identifier; adding one records its download URL,
 * license key, email, command line, optional start behavior and return-code actions.
 */
using System.Collections.Generic;
using Dalrotia.OE.WinCore.Interface;

namespace Dalrotia.OE.ServiceHost
{
    public interface IBundledProductsStorage
    {
        List<BundledProduct> GetBundledProducts();

        void RemoveBundledProduct(string serviceIdentifier);

        void AddBundledProduct(string serviceIdentifier, string downloadUrl, string base64LicenseKey, string email, string commandLine, ProcessStartBehavior? processStartBehavior, List<ReturnCodeAction> returnCodeActions);
    }
}
