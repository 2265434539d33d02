/*
 * Decides whether the bootstrapper may update itself by combining program options with environment
 * checks. Self-update is allowed only when every condition holds.
 */
using System.Linq;
using Dalrotia.Spotlight.Bootstrapper.Core.Configuration.Deployment;
using Dalrotia.Spotlight.Bootstrapper.Core.Helper;
using Dalrotia.Spotlight.Bootstrapper.Engine.Helper;

namespace Dalrotia.Spotlight.Bootstrapper.Services.SelfUpdate
{
    [DryIocAttributes.ExportEx(typeof(ISelfUpdateSupportedProvider))]
    public class SelfUpdateSupportedProvider : ISelfUpdateSupportedProvider
    {
        /// <summary>
        /// Actions under which self-update may run. Any other action, such as Repair, makes
        /// IsSupported return false.
        /// </summary>
        private static readonly BootstrapperAction[] SupportedActions =
        {
            BootstrapperAction.Unspecified,
            BootstrapperAction.Install,
            BootstrapperAction.Setup,
        };

        private readonly IProgramOptions _programOptions;
        private readonly ISha2AvailabilityProvider _sha2AvailabilityProvider;
        private readonly IRunModeProvider _runModeProvider;
        private readonly ISetupVariantProvider _setupVariantProvider;

        public SelfUpdateSupportedProvider(
            IProgramOptions programOptions,
            ISha2AvailabilityProvider sha2AvailabilityProvider,
            IRunModeProvider runModeProvider,
            ISetupVariantProvider setupVariantProvider)
        {
            _programOptions = programOptions;
            _sha2AvailabilityProvider = sha2AvailabilityProvider;
            _runModeProvider = runModeProvider;
            _setupVariantProvider = setupVariantProvider;
        }

        public bool IsSupported()
        {
            // The checks are evaluated left to right and stop at the first false one. Example:
            // with SelfUpdate set, Action Install and SHA-2 available but RunMode not Server, the
            // setup variant is never read.
            return _programOptions.SelfUpdate
                && SupportedActions.Contains(_programOptions.Action)
                && _sha2AvailabilityProvider.IsAvailable()
                && _runModeProvider.RunMode == RunMode.Server
                && _setupVariantProvider.SetupVariant == SetupVariant.Basic;
        }
    }
}
