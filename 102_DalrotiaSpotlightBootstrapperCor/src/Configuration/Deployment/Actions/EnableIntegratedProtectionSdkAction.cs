/*
 * Pre-deploy step that enables the IntegratedProtectionSdk and IntegratedSettings features
 * together. It enables them when the current experiment qualifies, or always for the WindowsStore
 * setup variant, and otherwise does nothing.
 */
using System;
using System.Linq;
using Dalrotia.Spotlight.Bootstrapper.Core.Helper;
using DryIocAttributes;

namespace Dalrotia.Spotlight.Bootstrapper.Core.Configuration.Deployment.Actions
{
    [ExportEx( typeof( IPreDeployAction ) )]
    public class EnableIntegratedProtectionSdkAction : IPreDeployAction
    {
        private const string EndpointProtectionExperimentPrefix = "spotlightep";
        /// <summary>
        /// Groups are matched ignoring case, so "Release" qualifies as well.
        /// </summary>
        private readonly string[] _validExperimentGroups = new string[ 2 ]
        {
      "release",
      "producttest"
        };
        private readonly IExperimentProvider _experimentProvider;
        private readonly IFeature _feature;
        private readonly ISetupVariantProvider _setupVariantProvider;

        public EnableIntegratedProtectionSdkAction(
          IExperimentProvider experimentProvider,
          IFeature feature,
          ISetupVariantProvider setupVariantProvider )
        {
            this._experimentProvider = experimentProvider;
            this._feature = feature;
            this._setupVariantProvider = setupVariantProvider;
        }

        public void Execute()
        {
            var experimentInfo = this._experimentProvider.GetExperiment();
            // An experiment qualifies only if it is non-null, its Id starts with the prefix
            // ignoring case, and its Group is listed. A null Id makes the ?. chain yield null,
            // which fails the != true test. For example, Id "SpotlightEP-7" with Group
            // "ProductTest" enables both features, while the same Id with Group "beta" returns
            // unless the variant is WindowsStore.
            if( ( experimentInfo == null || experimentInfo
            .Id?.StartsWith( EndpointProtectionExperimentPrefix, StringComparison.OrdinalIgnoreCase ) != true || !this._validExperimentGroups.Contains( experimentInfo.Group, StringComparer.OrdinalIgnoreCase ) ) && this._setupVariantProvider.SetupVariant != SetupVariant.WindowsStore )
                return;
            this._feature.Enable( "IntegratedProtectionSdk" );
            this._feature.Enable( "IntegratedSettings" );
        }
    }
}
