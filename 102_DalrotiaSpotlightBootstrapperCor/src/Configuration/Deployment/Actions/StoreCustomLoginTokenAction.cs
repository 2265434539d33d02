/*
 * Pre-deploy step that saves the login token parsed from the setup file name into the security
 * registry, under ConnectServices as CustomLoginToken. The same name, with a leading slash, is the
 * LoginWithToken launch switch.
 */
using Dalrotia.Spotlight.Bootstrapper.Core.Configuration.Deployment.Legacy;
using Dalrotia.Spotlight.Bootstrapper.Core.Helper;
using Dalrotia.Spotlight.Bootstrapper.Engine.Helper;
using DryIocAttributes;

namespace Dalrotia.Spotlight.Bootstrapper.Core.Configuration.Deployment.Actions
{
    [ExportEx( typeof( IPreDeployAction ) )]
    public class StoreCustomLoginTokenAction : IPreDeployAction
    {
        private readonly ISetupFileNameInfoProvider _fileNameInfoProvider;
        private readonly IConnectClientDetector _connectClientDetector;
        private readonly IDalrotiaSecurityRegistry _dalrotiaSecurityRegistry;

        public StoreCustomLoginTokenAction(
          ISetupFileNameInfoProvider fileNameInfoProvider,
          IConnectClientDetector connectClientDetector,
          IDalrotiaSecurityRegistry dalrotiaSecurityRegistry )
        {
            this._fileNameInfoProvider = fileNameInfoProvider;
            this._connectClientDetector = connectClientDetector;
            this._dalrotiaSecurityRegistry = dalrotiaSecurityRegistry;
        }

        public void Execute()
        {
            var token = this._fileNameInfoProvider.SetupFileNameInfo.Token;
            // Null and empty tokens are skipped, and so is any run where a connect client is
            // installed. Because of short-circuit evaluation, the detector is queried only after
            // the token check passes.
            if( token == null || token == string.Empty || this._connectClientDetector.IsInstalled() ) return;
            this._dalrotiaSecurityRegistry.Write( "ConnectServices", "CustomLoginToken", token );
        }
    }
}
