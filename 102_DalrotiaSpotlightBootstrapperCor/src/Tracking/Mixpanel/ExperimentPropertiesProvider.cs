/*
 * Adds the current experiment's id and group to the common tracking properties, each in a
 * one-element array under ExperimentIds and ExperimentGroups. With no experiment, or with an empty
 * or null id or group, it returns an empty dictionary, so nothing is contributed.
 */
using System.Collections.Generic;
using Dalrotia.Spotlight.Bootstrapper.Core.Helper;
using DryIocAttributes;

namespace Dalrotia.Spotlight.Bootstrapper.Core.Tracking.Mixpanel
{
    [ExportEx(typeof(IPropertiesProvider))]
    public class ExperimentPropertiesProvider : IPropertiesProvider
    {
        private readonly IExperimentProvider _experimentProvider;

        public ExperimentPropertiesProvider(IExperimentProvider experimentProvider)
        {
            _experimentProvider = experimentProvider;
        }

        public IDictionary<string, object> GetProperties()
        {
            var experiment = _experimentProvider.GetExperiment();

            // The ?. covers a null experiment. Once Id is non-empty, the experiment is non-null,
            // so reading Group is safe from a null reference.
            if (!string.IsNullOrEmpty(experiment?.Id) && !string.IsNullOrEmpty(experiment.Group))
            {
                var experimentProperties = new Dictionary<string, object>();

                experimentProperties.Add("ExperimentIds", new[] { experiment.Id });
                experimentProperties.Add("ExperimentGroups", new[] { experiment.Group });

                return experimentProperties;
            }

            return new Dictionary<string, object>();
        }
    }
}
