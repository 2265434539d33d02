/*
 * Verifier for SupportedCountryVerificationInfo that returns the country verification result from
 * ICountryInfo unless the check is bypassed. Migration and migration-cleanup actions, as well as
 * uninstall runs, return Success without consulting the country. Any other info type yields
 * Unknown and logs an error.
 */
using System.Collections.Generic;
using System.Linq;
using Dalrotia.Spotlight.Bootstrapper.Core.Helper;
using Dalrotia.Spotlight.Bootstrapper.Engine.Configuration;
using Dalrotia.Spotlight.Bootstrapper.Engine.Helper;
using Dalrotia.Spotlight.Bootstrapper.Engine.Verification;
using Dalrotia.Spotlight.Bootstrapper.Logging;
using DryIocAttributes;

namespace Dalrotia.Spotlight.Bootstrapper.Core.Configuration.Verifiers
{
    [ExportEx(typeof(IVerifier))]
    internal class SupportedCountryVerifier : IVerifier
    {
        private readonly ICountryInfo _countryInfo;
        private readonly IProgramOptions _programOptions;
        private readonly IRunModeProvider _runModeProvider;
        private readonly ILogger _logger = LoggerFactory.GetLogger<SupportedCountryVerifier>();

        /// <summary>
        /// Program actions for which the country check is skipped; Contains looks through these
        /// three entries in turn.
        /// </summary>
        private readonly BootstrapperAction[] _skippableActions =
        {
            BootstrapperAction.PerformMigration,
            BootstrapperAction.PerformAvirastMigration,
            BootstrapperAction.CleanupAvirastMigration
        };

        public SupportedCountryVerifier(ICountryInfo countryInfo, IProgramOptions programOptions, IRunModeProvider runModeProvider)
        {
            _countryInfo = countryInfo;
            _programOptions = programOptions;
            _runModeProvider = runModeProvider;
        }

        public bool Supports(IVerificationInfo value)
        {
            return value is SupportedCountryVerificationInfo;
        }

        public VerificationResult Verify(IVerificationInfo value, IEnumerable<PackageInfo> packageInfos)
        {
            // Guards Verify against info that Supports would reject; a null value also ends up
            // here and logs an empty type name.
            if (!(value is SupportedCountryVerificationInfo))
            {
                _logger.Error(
                    $"Incorrect verification info provided. Expected {nameof(SupportedCountryVerificationInfo)}, but got {value?.GetType()}");
                return VerificationResult.Unknown;
            }

            if (_skippableActions.Contains(_programOptions.Action))
            {
                _logger.Info(
                    $"Embargo country verification skipped because the action is {_programOptions.Action}");
                return VerificationResult.Success;
            }

            // An uninstall run also passes; it is checked after the action, so either condition
            // alone is enough to skip the country lookup.
            if (_runModeProvider.RunMode == RunMode.Uninstall)
            {
                return VerificationResult.Success;
            }

            return _countryInfo.VerificationResult;
        }
    }
}
