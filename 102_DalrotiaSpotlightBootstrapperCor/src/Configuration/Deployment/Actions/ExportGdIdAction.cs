/*
 * Pre-deploy step that refreshes the gdId registry value from the tracking id parsed from the
 * setup file name.
 */
using Dalrotia.Spotlight.Bootstrapper.Core.Helper;
using Dalrotia.Spotlight.Bootstrapper.Core.Tracking;
using Dalrotia.Spotlight.Bootstrapper.Engine.Helper;
using DryIocAttributes;

namespace Dalrotia.Spotlight.Bootstrapper.Core.Configuration.Deployment.Actions
{
    [ExportEx( typeof( IPreDeployAction ) )]
    public class ExportGdIdAction : IPreDeployAction
    {
        private readonly ISetupFileNameInfoProvider _fileNameInfoProvider;
        private readonly ICommonDalrotiaRegistry _registry;

        public ExportGdIdAction(
          ISetupFileNameInfoProvider fileNameInfoProvider, ICommonDalrotiaRegistry registry )
        {
            this._fileNameInfoProvider = fileNameInfoProvider;
            this._registry = registry;
        }

        public void Execute()
        {
            // Deleting first means that a run whose tracking id gives no GdId leaves no stale
            // value from an earlier setup.
            this._registry.Delete( "gdId" );
            // MatchSome runs the callback only when Create produced a value. A null
            // SetupFileNameInfo passes a null tracking id through the ?. operator.
            TrackingIdInfo.Create( this._fileNameInfoProvider.SetupFileNameInfo?.TrackingId )
            .MatchSome( info => {
                if( info.GdId == null )
                    return;
                this._registry.Write( "gdId", info.GdId );
            } );
        }
    }
}
