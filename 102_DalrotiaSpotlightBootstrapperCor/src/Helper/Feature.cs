/*
 * Stores on/off feature flags as boolean values under a Features subkey of the security registry.
 * IsEnabled reads a flag with a default chosen by the caller. Enable writes true, and Clear
 * deletes the value instead of storing false. Both Enable and Clear log at Info level before
 * touching the registry.
 */
#region Usings

using Dalrotia.Spotlight.Bootstrapper.Engine.Helper;
using Dalrotia.Spotlight.Bootstrapper.Logging;
using DryIocAttributes;
using ILogger = Dalrotia.Spotlight.Bootstrapper.Logging.ILogger;

#endregion

namespace Dalrotia.Spotlight.Bootstrapper.Core.Helper
{
    #region Interface

    public interface IFeature
    {
        #region Methods

        bool IsEnabled(string featureName, bool defaultValue = false);

        void Enable(string featureName);

        void Clear(string featureName);

        #endregion
    }

    #endregion

    #region Class

    [ExportEx(typeof(IFeature))]
    public class Feature : IFeature
    {
        #region Members

        private const string FeaturesRegistrySubKey = "Features";

        private readonly IDalrotiaSecurityRegistry _dalrotiaSecurityRegistry;
        private readonly ILogger _logger;

        #endregion

        #region Constructors

        public Feature(IDalrotiaSecurityRegistry dalrotiaSecurityRegistry, ILogger<Feature> logger)
        {
            _dalrotiaSecurityRegistry = dalrotiaSecurityRegistry;
            _logger = logger;
        }

        #endregion

        #region Methods

        /// <summary>
        /// Callers choose the answer for an unset flag through defaultValue, which is handed to the
        /// registry read.
        /// </summary>
        public bool IsEnabled(string featureName, bool defaultValue = false)
        {
            return _dalrotiaSecurityRegistry.Read(FeaturesRegistrySubKey, featureName, defaultValue);
        }

        public void Enable(string featureName)
        {
            _logger.Info($"Enabling {featureName} feature");
            _dalrotiaSecurityRegistry.Write(FeaturesRegistrySubKey, featureName, true);
        }

        public void Clear(string featureName)
        {
            _logger.Info($"Disabling {featureName} feature");
            // Deleting leaves the flag unset, not false.
            _dalrotiaSecurityRegistry.Delete(FeaturesRegistrySubKey, featureName);
        }

        #endregion
    }

    #endregion
}
