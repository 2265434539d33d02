/*
 * Pre-deploy step that delegates to IExperimentStorage.SaveExperimentIfNew, so whether anything is
 * stored depends wholly on that storage's own check.
 */
using Dalrotia.Spotlight.Bootstrapper.Core.Helper;
using DryIocAttributes;

namespace Dalrotia.Spotlight.Bootstrapper.Core.Configuration.Deployment.Actions
{
    [ExportEx( typeof( IPreDeployAction ) )]
    public class StoreExperimentInformationAction : IPreDeployAction
    {
        private readonly IExperimentStorage _experimentStorage;

        public StoreExperimentInformationAction( IExperimentStorage experimentStorage ) =>
            this._experimentStorage = experimentStorage;

        public void Execute() => this._experimentStorage.SaveExperimentIfNew();
    }
}
