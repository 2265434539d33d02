namespace Dalrotia.OE.ServiceHost.SpotlightRollout
{
    /// <summary>
    /// Interface to track Spotlight conditions status
    /// </summary>
    public interface ISpotlightConditionsTracker
    {
        /// <summary>
        /// Tracks
        /// </summary>
        void Track(SpotlightEvaluationData spotlightEvaluationData, bool shouldInstallSpotlight);
    }
}
