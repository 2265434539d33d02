/*
 * Supplies per-run properties for the common tracking set: where the download came from, the
 * bundle, the bootstrapper version, the requested action and run mode, the silent flag, the
 * session id, the UI language and the resume source. Values are read from the injected services on
 * every GetProperties call.
 */
using System.Collections.Generic;
using Dalrotia.Spotlight.Bootstrapper.Core.Helper;
using Dalrotia.Spotlight.Bootstrapper.Core.Translation;
using DryIocAttributes;
using Dalrotia.Spotlight.Bootstrapper.Engine.Helper;

namespace Dalrotia.Spotlight.Bootstrapper.Core.Tracking.Mixpanel
{
    [ExportEx(typeof(IPropertiesProvider))]
    public class SessionPropertiesProvider : IPropertiesProvider
    {
        private readonly IDownloadSourceProvider _downloadSourceProvider;
        private readonly IBundleDetails _bundleDetails;
        private readonly IBootstrapperVersion _bootstrapperVersion;
        private readonly IRunModeProvider _runModeProvider;
        private readonly IProgramOptions _programOptions;
        private readonly ISessionInfoStorage _sessionInfoStorage;
        private readonly ICurrentCultureProvider _currentCultureProvider;

        public SessionPropertiesProvider(
            IDownloadSourceProvider downloadSourceProvider,
            IBundleDetails bundleDetails,
            IBootstrapperVersion bootstrapperVersion,
            IRunModeProvider runModeProvider,
            IProgramOptions programOptions,
            ISessionInfoStorage sessionInfoStorage,
            ICurrentCultureProvider currentCultureProvider)
        {
            _downloadSourceProvider = downloadSourceProvider;
            _bundleDetails = bundleDetails;
            _bootstrapperVersion = bootstrapperVersion;
            _runModeProvider = runModeProvider;
            _programOptions = programOptions;
            _sessionInfoStorage = sessionInfoStorage;
            _currentCultureProvider = currentCultureProvider;
        }

        public IDictionary<string, object> GetProperties()
        {
            // All nine values are evaluated inside one initializer, so a single throwing service
            // loses every property of this provider. Action and RunMode are sent as their ToString
            // text. Session ID is null when GetOrAdd returns null.
            return new Dictionary<string, object>
            {
                { "Download Source", _downloadSourceProvider.GetDownloadSource() },
                { "Bundle ID", _bundleDetails.BundleId },
                { "Bootstrapper Version", _bootstrapperVersion.ToString() },
                { "Action", _programOptions.Action.ToString() },
                { "RunMode", _runModeProvider.RunMode.ToString() },
                { "Silent", _programOptions.Silent },
                { "Session ID", _sessionInfoStorage.GetOrAdd()?.SessionId },
                { "Spotlight Language", _currentCultureProvider.FourLetterLanguage },
                { "Resume Source", _programOptions.ResumeSource }
            };
        }
    }
}
