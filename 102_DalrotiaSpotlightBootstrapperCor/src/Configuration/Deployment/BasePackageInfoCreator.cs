/*
 * Gives package-info creators shared access to the bundle id, download source and filename
 * language from the setup file name info. Any missing piece becomes an empty string, so subclasses
 * never see null.
 */
using Dalrotia.Spotlight.Bootstrapper.Engine.Configuration;
using Dalrotia.Spotlight.Bootstrapper.Core.Helper;


namespace Dalrotia.Spotlight.Bootstrapper.Core.Configuration.Deployment
{
    public abstract class BasePackageInfoCreator
    {
        protected BasePackageInfoCreator(ISetupFileNameInfoProvider setupFileNameInfoProvider)
        {
            _setupFileNameInfoProvider = setupFileNameInfoProvider;
        }

        protected string BundleId => _setupFileNameInfoProvider.SetupFileNameInfo?.BundleId ?? string.Empty;
        protected string DownloadSource => _setupFileNameInfoProvider.SetupFileNameInfo?.DownloadSource?.Source ?? string.Empty;
        /// <summary>
        /// ToLower uses the current culture, so "DE" becomes "de".
        /// </summary>
        protected string FilenameLanguage => _setupFileNameInfoProvider.SetupFileNameInfo?.Language?.ToLower() ?? string.Empty;

        private readonly ISetupFileNameInfoProvider _setupFileNameInfoProvider;
    }
}
