namespace Dalrotia.OE.ServiceHost.SpotlightRollout
{
    /// <summary>
    /// Workflow responsible for Spotlight rollout
    /// </summary>
    public interface ISpotlightRolloutWorkflow
    {
        /// <summary>
        /// Starts workflow
        /// </summary>
        void Start();
        
        
        /// <summary>
        /// Runs migration work for the Spotlight rollout.
        /// </summary>
        void Migrate();
    }
}
