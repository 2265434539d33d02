/*
 * Pre-deploy step that only delegates to IRestartStateHelper.SetRestartRequiredState and adds no
 * checks or state of its own.
 */
using Dalrotia.Spotlight.Bootstrapper.Engine.Helper;
using DryIocAttributes;

namespace Dalrotia.Spotlight.Bootstrapper.Core.Configuration.Deployment.Actions
{
    [ExportEx( typeof( IPreDeployAction ) )]
    public class SetRestartRequiredStateAction : IPreDeployAction
    {
        private readonly IRestartStateHelper _restartStateHelper;

        public SetRestartRequiredStateAction( IRestartStateHelper restartStateHelper ) =>
            this._restartStateHelper = restartStateHelper;

        public void Execute() => this._restartStateHelper.SetRestartRequiredState();
    }
}
