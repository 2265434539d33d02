/*
 * Pre-deploy step that enables the IntegratedOpswatSdk feature on every run. Unlike the sibling
 * actions, it checks no detector or experiment.
 */
using Dalrotia.Spotlight.Bootstrapper.Core.Helper;
using DryIocAttributes;

namespace Dalrotia.Spotlight.Bootstrapper.Core.Configuration.Deployment.Actions
{
    [ExportEx( typeof( IPreDeployAction ) )]
    public class EnableIntegratedOpswatSdkAction : IPreDeployAction
    {
        private readonly IFeature _feature;

        public EnableIntegratedOpswatSdkAction( IFeature feature ) =>
            this._feature = feature;

        public void Execute() => this._feature.Enable( "IntegratedOpswatSdk" );
    }
}
