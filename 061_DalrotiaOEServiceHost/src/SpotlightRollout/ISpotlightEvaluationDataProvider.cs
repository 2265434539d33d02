namespace Dalrotia.OE.ServiceHost.SpotlightRollout
{
    /// <summary>
    /// Interface for information required to evaluate Spotlight rollout conditions
    /// </summary>
    public interface ISpotlightEvaluationDataProvider
    {
        /// <summary>
        /// Returns Spotlight evaluation data
        /// </summary>
        SpotlightEvaluationData GetEvaluationData();
    }
}
