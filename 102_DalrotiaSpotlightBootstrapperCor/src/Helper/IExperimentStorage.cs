namespace Dalrotia.Spotlight.Bootstrapper.Core.Helper
{
    /// <summary>
    /// Extends the provider with saving the experiment, which happens only when it is new.
    /// </summary>
    public interface IExperimentStorage : IExperimentProvider
    {
        void SaveExperimentIfNew();
    }
}
