/*
 * Turns a prototype name into product info: the string is parsed case-insensitively into
 * AppPrototype, and on success AppInfo builds the product with the given license type.
 */
using System;
using Dalrotia.Connect.Installer.REST.Models;

namespace Dalrotia.Connect.Installer.Deployment.App
{
    public class AppInfoCreator : IAppInfoCreator
    {
        public bool TryCreateFromPrototype(string prototype, LicenseType licenseType, out IProductInfo productInfo)
        {
            productInfo = null;
            
            // A name that doesn't parse returns false and leaves productInfo null.
            if (Enum.TryParse(prototype, true, out AppPrototype appPrototype))
            {
                productInfo = AppInfo.CreateFromPrototype(appPrototype, licenseType);
                return true;
            }

            return false;
        }
    }
}
