/*
 * Picks the experiment id and group to report. The registry pair is used when both of its values
 * are present; otherwise the pair from the setup file's download source is used.
 */
using Dalrotia.Spotlight.Bootstrapper.Engine.Helper;
using DryIocAttributes;

namespace Dalrotia.Spotlight.Bootstrapper.Core.Helper
{
    [ExportEx(typeof(IExperimentProvider))]
    public class ExperimentProvider : IExperimentProvider
    {
        private readonly ISetupFileNameInfoProvider _setupFileNameInfoProvider;
        private readonly ICommonDalrotiaRegistry _registry;

        public ExperimentProvider(ISetupFileNameInfoProvider setupFileNameInfoProvider,
            ICommonDalrotiaRegistry registry)
        {
            _setupFileNameInfoProvider = setupFileNameInfoProvider;
            _registry = registry;
        }

        public ExperimentInfo GetExperiment()
        {
            var experimentId = _registry.Read("ExperimentId", string.Empty);
            var experimentGroup = _registry.Read("ExperimentGroup", string.Empty);

            // The pair is replaced as a whole. A registry id of "a" with an empty group yields
            // both values from the setup file, never a mix. The fallback values are not checked,
            // so they may still be empty.
            if (!IsValidExperiment(experimentId, experimentGroup))
            {
                experimentId = _setupFileNameInfoProvider.SetupFileNameInfo.DownloadSource.Experiment.Id;
                experimentGroup = _setupFileNameInfoProvider.SetupFileNameInfo.DownloadSource.Experiment.Group;
            }

            return new ExperimentInfo(experimentId, experimentGroup);
        }

        private static bool IsValidExperiment(string id, string group)
        {
            return !string.IsNullOrEmpty(id) && !string.IsNullOrEmpty(group);
        }
    }
}
