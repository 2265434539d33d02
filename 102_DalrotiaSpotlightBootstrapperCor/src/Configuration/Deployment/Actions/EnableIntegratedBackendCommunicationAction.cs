/*
 * Pre-deploy step that enables the IntegratedBackendCommunication feature only when the connect
 * client detector reports no installation.
 */
using Dalrotia.Spotlight.Bootstrapper.Core.Configuration.Deployment.Legacy;
using Dalrotia.Spotlight.Bootstrapper.Core.Helper;
using DryIocAttributes;

namespace Dalrotia.Spotlight.Bootstrapper.Core.Configuration.Deployment.Actions
{
    [ExportEx( typeof( IPreDeployAction ) )]
    public class EnableIntegratedBackendCommunicationAction : IPreDeployAction
    {
        private readonly IConnectClientDetector _connectClientDetector;
        private readonly IFeature _feature;

        public EnableIntegratedBackendCommunicationAction(
          IConnectClientDetector connectClientDetector, IFeature feature )
        {
            this._connectClientDetector = connectClientDetector;
            this._feature = feature;
        }

        public void Execute()
        {
            // An installed connect client leaves the feature untouched, and nothing is disabled
            // here in that case.
            if( this._connectClientDetector.IsInstalled() ) return;
            this._feature.Enable( "IntegratedBackendCommunication" );
        }
    }
}
