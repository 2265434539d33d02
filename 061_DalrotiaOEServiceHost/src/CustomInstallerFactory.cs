/*
 * Chooses the custom installer for a service from its identifier, falling back to the no-op
 * default installer for any other identifier.
 */
using System.ComponentModel.Composition;
using Dalrotia.OE.WinCore.Interface;

namespace Dalrotia.OE.ServiceHost
{
    [Export(typeof (ICustomInstallerFactory))]
    public class CustomInstallerFactory : ICustomInstallerFactory
    {
        #region ICustomInstallerFactory implementation

        public ICustomInstaller Create(ServiceModel serviceModel)
        {
            // A null model gives a null switch value, which matches no case and yields the default
            // installer.
            switch (serviceModel?.ServiceIdentifier)
            {
                case "antivirus":
                    return new AntivirusInstaller();
                case "spotlight":
                    return new SpotlightInstaller();
                default:
                    return new DefaultCustomInstaller();
            }
        }
        #endregion
    }
}
