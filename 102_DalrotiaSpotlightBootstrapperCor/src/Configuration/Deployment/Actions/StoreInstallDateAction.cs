/*
 * Pre-deploy step that records the current UTC time, read from the injected IClock, as
 * BootstrapperInstallationStartDate in the common registry.
 */
using Dalrotia.Spotlight.Bootstrapper.Core.Helper;
using Dalrotia.Spotlight.Bootstrapper.Engine.Helper;
using DryIocAttributes;

namespace Dalrotia.Spotlight.Bootstrapper.Core.Configuration.Deployment.Actions
{
    [ExportEx( typeof( IPreDeployAction ) )]
    public class StoreInstallDateAction : IPreDeployAction
    {
        private readonly ICommonDalrotiaRegistry _commonDalrotiaRegistry;
        private readonly IClock _clock;

        public StoreInstallDateAction(
          ICommonDalrotiaRegistry commonDalrotiaRegistry, IClock clock )
        {
            this._commonDalrotiaRegistry = commonDalrotiaRegistry;
            this._clock = clock;
        }

        /// <summary>
        /// DateUtils.ToString sets the text format, and the value is written on each execution with
        /// no check for an existing date.
        /// </summary>
        public void Execute() => this._commonDalrotiaRegistry.Write( "BootstrapperInstallationStartDate", DateUtils.ToString( this._clock.UtcNow ) );
    }
}
