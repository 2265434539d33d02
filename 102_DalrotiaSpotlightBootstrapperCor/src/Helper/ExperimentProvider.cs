/*
 * Tracks which experiment this installation belongs to, as an id and group pair. The pair stored
 * in the common registry takes priority when both of its values are non-empty; otherwise the pair
 * parsed from the setup file name's download source is used. SaveExperimentIfNew copies the
 * file-name pair into the registry once. After that, GetExperiment and HasExperiment keep
 * returning the registry pair even if later setup files carry a different one.
 */
#region Usings

using System;
using Dalrotia.Spotlight.Bootstrapper.Engine.Helper;
using DryIocAttributes;
using ILogger = Dalrotia.Spotlight.Bootstrapper.Logging.ILogger;
using LoggerFactory = Dalrotia.Spotlight.Bootstrapper.Logging.LoggerFactory;

#endregion

namespace Dalrotia.Spotlight.Bootstrapper.Core.Helper
{
    #region Enums

    /// <summary>
    /// Each member maps to one fixed id and group pair in the static HasExperiment switch.
    /// </summary>
    public enum KnownExperiments
    {
        SafeSearch,
        Launcher2Spotlight,
        SecureBrowser
    }

    #endregion

    #region Interface

    public interface IExperimentStorage
    {
        void SaveExperimentIfNew();
    }

    #endregion

    #region Interface

    public interface IExperimentProvider
    {
        #region Methods

        bool HasExperiment(KnownExperiments experiment);

        ExperimentInfo GetExperiment();

        #endregion
    }

    #endregion

    #region Class

    /// <summary>
    /// Exported under both interfaces, so either of them can be resolved from the container.
    /// </summary>
    [ExportEx(typeof(IExperimentProvider))]
    [ExportEx(typeof(IExperimentStorage))]
    public class ExperimentStorage : IExperimentStorage, IExperimentProvider
    {
        #region Members

        private const string ExperimentIdValueName = "ExperimentId";

        private const string ExperimentGroupValueName = "ExperimentGroup";

        private readonly ICommonDalrotiaRegistry _registry;

        private readonly ISetupFileNameInfoProvider _setupFileNameInfoProvider;

        private readonly ILogger _logger = LoggerFactory.GetLogger<ExperimentStorage>();

        #endregion

        #region Constructors

        public ExperimentStorage(ISetupFileNameInfoProvider setupFileNameInfoProvider, ICommonDalrotiaRegistry registry)
        {
            _setupFileNameInfoProvider = setupFileNameInfoProvider;
            _registry = registry;
        }

        #endregion

        #region Methods

        public bool HasExperiment(KnownExperiments experiment)
        {
            return HasExperiment(GetExperiment(), experiment);
        }

        public ExperimentInfo GetExperiment()
        {
            var experimentFromReg = GetRegistryExperiment();

            return experimentFromReg.IsValid ? experimentFromReg : GetFileNameExperiment();
        }

        /// <summary>
        /// A registry pair with only one of its two values present counts as invalid, so both
        /// values are overwritten from the file name.
        /// </summary>
        public void SaveExperimentIfNew()
        {
            var registryExperiment = GetRegistryExperiment();

            if (registryExperiment.IsValid)
            {
                _logger.Info(
                    $"{ExperimentIdValueName} and {ExperimentGroupValueName} already exist in registry. " +
                    $"Do not use data from file name.");

                return;
            }

            _logger.Info(
                $"Saving {ExperimentIdValueName} and {ExperimentGroupValueName} from file name into registry.");

            var fileNameExperiment = GetFileNameExperiment();
            _registry.Write(ExperimentIdValueName, fileNameExperiment.Id);
            _registry.Write(ExperimentGroupValueName, fileNameExperiment.Group);

            // The marker is written as the lowercase text "true", not as a boolean.
            _registry.Write("HasNewLocalExperimentId", bool.TrueString.ToLowerInvariant());
        }

        private ExperimentInfo GetFileNameExperiment() =>
            _setupFileNameInfoProvider.SetupFileNameInfo.DownloadSource.Experiment;

        /// <summary>
        /// Each comparison calls Equals on the literal, so a null id or group gives false instead
        /// of throwing. Matching ignores case.
        /// </summary>
        private static bool HasExperiment(ExperimentInfo experiment, KnownExperiments knownExperiment)
        {
            switch (knownExperiment)
            {
                case KnownExperiments.SafeSearch:
                    return "spotlightsafesearch2".Equals(experiment.Id, StringComparison.OrdinalIgnoreCase) &&
                           "sptlinstall".Equals(experiment.Group, StringComparison.OrdinalIgnoreCase);

                case KnownExperiments.Launcher2Spotlight:
                    return "launcher2spotlight".Equals(experiment.Id, StringComparison.OrdinalIgnoreCase) &&
                           "bs1".Equals(experiment.Group, StringComparison.OrdinalIgnoreCase);

                case KnownExperiments.SecureBrowser:
                    return "spotlightbrowsernew".Equals(experiment.Id, StringComparison.OrdinalIgnoreCase) &&
                           "test".Equals(experiment.Group, StringComparison.OrdinalIgnoreCase);

                // Enum values outside the three known members never match.
                default:
                    return false;
            }
        }

        /// <summary>
        /// Empty-string defaults are passed, so an absent or empty value leaves IsValid false and
        /// sends GetExperiment to the file name.
        /// </summary>
        private ExperimentInfo GetRegistryExperiment() =>
            new ExperimentInfo(
                _registry.Read(ExperimentIdValueName, string.Empty),
                _registry.Read(ExperimentGroupValueName, string.Empty));

        #endregion
    }

    #endregion
}
