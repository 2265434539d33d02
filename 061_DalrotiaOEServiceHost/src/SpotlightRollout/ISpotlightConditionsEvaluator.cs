namespace Dalrotia.OE.ServiceHost.SpotlightRollout
{
    /// <summary>
    /// API to evaluate Spotlight installation conditions
    /// </summary>
    public interface ISpotlightConditionsEvaluator
    {
        /// <summary>
        /// Returns information whether Spotlight should be installed  or not
        /// </summary>
        bool ShouldInstallSpotlight(SpotlightEvaluationData spotlightInstallConditions);
    }
}
