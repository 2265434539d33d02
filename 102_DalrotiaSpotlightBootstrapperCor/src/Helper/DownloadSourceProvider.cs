/*
 * Decides the download source string for this setup run. A Windows Store setup variant gets a
 * fixed value. Otherwise the source part of the setup file name wins, then the DownloadSource
 * value from the security registry, and finally an empty string, so the result is never null.
 */
#region Usings

using Dalrotia.Spotlight.Bootstrapper.Engine.Helper;
using DryIocAttributes;

#endregion

namespace Dalrotia.Spotlight.Bootstrapper.Core.Helper
{
    #region Interface

    public interface IDownloadSourceProvider
    {
        string GetDownloadSource();
    }

    #endregion

    #region Class

    [ExportEx(typeof(IDownloadSourceProvider))]
    public class DownloadSourceProvider : IDownloadSourceProvider
    {
        private readonly IDalrotiaSecurityRegistry _dalrotiaSecurityRegistry;

        private readonly ISetupFileNameInfoProvider _setupFileNameInfoProvider;

        private readonly ISetupVariantProvider _setupVariantProvider;

        #region Constructors

        public DownloadSourceProvider(
            ISetupFileNameInfoProvider setupFileNameInfoProvider,
            IDalrotiaSecurityRegistry dalrotiaSecurityRegistry,
            ISetupVariantProvider setupVariantProvider)
        {
            _setupFileNameInfoProvider = setupFileNameInfoProvider;
            _dalrotiaSecurityRegistry = dalrotiaSecurityRegistry;
            _setupVariantProvider = setupVariantProvider;
        }

        #endregion

        public string GetDownloadSource()
        {
            if (_setupVariantProvider.SetupVariant == SetupVariant.WindowsStore)
            {
                return "winstore";
            }

            // Each lookup turns empty text into null, which is what lets the ?? chain fall through
            // to the next source.
            return GetFromFileName() ?? GetFromRegistry() ?? GetFallbackValue();
        }

        #region Methods

        private string GetFromRegistry()
        {
            // A null default is passed, and both null and empty results fall through to the next
            // step.
            var source = _dalrotiaSecurityRegistry.Read("DownloadSource", null);
            if (!string.IsNullOrEmpty(source))
            {
                return source;
            }

            return null;
        }

        private string GetFromFileName()
        {
            // Uses only the Source part of the file name's download source and ignores its
            // experiment.
            var source = _setupFileNameInfoProvider.SetupFileNameInfo.DownloadSource.Source;

            return !string.IsNullOrEmpty(source) ? source : null;
        }

        private static string GetFallbackValue()
        {
            return string.Empty;
        }

        #endregion
    }

    #endregion
}
