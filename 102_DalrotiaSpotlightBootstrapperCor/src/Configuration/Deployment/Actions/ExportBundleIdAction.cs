/*
 * Pre-deploy step that copies the bundle id parsed from the setup file name into the common
 * registry as BundleId.
 */
using Dalrotia.Spotlight.Bootstrapper.Core.Helper;
using Dalrotia.Spotlight.Bootstrapper.Engine.Helper;
using DryIocAttributes;

namespace Dalrotia.Spotlight.Bootstrapper.Core.Configuration.Deployment.Actions
{
    [ExportEx( typeof( IPreDeployAction ) )]
    public class ExportBundleIdAction : IPreDeployAction
    {
        private readonly ISetupFileNameInfoProvider _fileNameInfoProvider;
        private readonly ICommonDalrotiaRegistry _registry;

        public ExportBundleIdAction(
          ISetupFileNameInfoProvider fileNameInfoProvider, ICommonDalrotiaRegistry registry )
        {
            this._fileNameInfoProvider = fileNameInfoProvider;
            this._registry = registry;
        }

        public void Execute()
        {
            var bundleId = this._fileNameInfoProvider.SetupFileNameInfo.BundleId;
            // A null or empty id writes nothing and deletes nothing, so any BundleId value written
            // by an earlier run stays in place.
            if( bundleId == null || bundleId == string.Empty ) return;
            this._registry.Write( "BundleId", bundleId );
        }
    }
}
