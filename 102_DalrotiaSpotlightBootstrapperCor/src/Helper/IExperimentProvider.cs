namespace Dalrotia.Spotlight.Bootstrapper.Core.Helper
{
    using Dalrotia.Functional;

    /// <summary>
    /// Returns the current experiment and checks whether a given known experiment applies.
    /// </summary>
    public interface IExperimentProvider
    {
        ExperimentInfo GetExperiment();

        bool HasExperiment(KnownExperiments experiment);
    }
}
