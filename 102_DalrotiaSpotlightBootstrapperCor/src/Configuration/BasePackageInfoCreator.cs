/*
 * Shared base for package creators that need the user's culture or details taken from the setup
 * file name. Every property asks its provider again on each access, so nothing is cached and a
 * later Create call sees current values. Missing setup file name details never surface as null:
 * each such property falls back to an empty string, which derived creators test to leave out
 * optional installer arguments.
 */
using System;
using Dalrotia.Spotlight.Bootstrapper.Core.Translation;
using Dalrotia.Spotlight.Bootstrapper.Core.Helper;

namespace Dalrotia.Spotlight.Bootstrapper.Core.Configuration
{
    public abstract class BasePackageInfoCreator
    {
        private readonly ICurrentCultureProvider _currentCultureProvider;
        private readonly ISetupFileNameInfoProvider _setupFileNameInfoProvider;

        protected BasePackageInfoCreator(ICurrentCultureProvider currentCultureProvider, ISetupFileNameInfoProvider setupFileNameInfoProvider)
        {
            _currentCultureProvider = currentCultureProvider;
            _setupFileNameInfoProvider = setupFileNameInfoProvider;
        }

        protected string TwoLetterLanguage
        {
            get { return _currentCultureProvider.GetCultureInfo().TwoLetterISOLanguageName.ToLower(); }
        }

        protected string FourLetterLanguage
        {
            // CultureInfo.Name in lower case, so "de-DE" becomes "de-de"; the invariant culture
            // has an empty Name and gives an empty string.
            get { return _currentCultureProvider.GetCultureInfo().Name.ToLower(); }
        }

        protected string BundleId
        {
            get
            {
                if (_setupFileNameInfoProvider.SetupFileNameInfo != null)
                {
                    return _setupFileNameInfoProvider.SetupFileNameInfo.BundleId ?? string.Empty;
                }
                return string.Empty;
            }
        }

        protected string DownloadSource
        {
            get
            {
                // Both the setup file name info and its DownloadSource must be present. If either
                // is missing, or Source is null, the result is an empty string.
                if (_setupFileNameInfoProvider.SetupFileNameInfo != null && _setupFileNameInfoProvider.SetupFileNameInfo.DownloadSource != null)
                {
                    return _setupFileNameInfoProvider.SetupFileNameInfo.DownloadSource.Source ?? string.Empty;
                }
                return string.Empty;
            }
        }

        protected string FilenameLanguage
        {
            get
            {
                return (_setupFileNameInfoProvider.SetupFileNameInfo?.Language ?? string.Empty).ToLower();
            }
        }

        public enum DownloadServer
        {
            Download,
            Package
        }

        protected virtual string GetDownloadDomain(DownloadServer downloadServer, BackendEnvironment backendEnvironment)
        {
            // The Acc environment gets one fixed host whichever server is asked for; every other
            // environment picks one of two host names by server kind.
            if (backendEnvironment == BackendEnvironment.Acc)
            {
                return "10.120.44.100";
            }

            return downloadServer == DownloadServer.Download ? "download.vendor.example" : "package.vendor.example";
        }
    }
}
