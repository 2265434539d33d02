/*
 * Pre-deploy step that applies the launcher registry footprint through IConnectClientFootprint,
 * but only when no connect client is detected.
 */
using Dalrotia.Spotlight.Bootstrapper.Core.Configuration.Common;
using Dalrotia.Spotlight.Bootstrapper.Core.Configuration.Deployment.Legacy;
using DryIocAttributes;

namespace Dalrotia.Spotlight.Bootstrapper.Core.Configuration.Deployment.Actions
{
    [ExportEx( typeof( IPreDeployAction ) )]
    public class FakeLauncherInstallationAction : IPreDeployAction
    {
        private readonly IConnectClientDetector _connectClientDetector;
        private readonly IConnectClientFootprint _connectClientFootprint;

        public FakeLauncherInstallationAction(
          IConnectClientDetector connectClientDetector,
          IConnectClientFootprint connectClientFootprint )
        {
            this._connectClientDetector = connectClientDetector;
            this._connectClientFootprint = connectClientFootprint;
        }

        public void Execute()
        {
            // When the detector reports an installed client, Apply is never called, so none of its
            // registry writes happen on that machine.
            if( this._connectClientDetector.IsInstalled() ) return;
            this._connectClientFootprint.Apply();
        }
    }
}
