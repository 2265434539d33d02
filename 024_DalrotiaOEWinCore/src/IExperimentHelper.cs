namespace Dalrotia.OE.WinCore
{
    /// <summary>
    /// Handles experiment id and group.
    /// </summary>
    public interface IExperimentHelper
    {
        /// <summary>
        /// Determin if an active experiment is keep on local system or is reset on uninstall
        /// </summary>
        bool KeepLocalExperimentId { get; }

        /// <summary>
        /// A not Transfered experiment result
        /// </summary>
        bool HasNewLocalExperimentId { get; set; }

        /// <summary>
        /// Updates the experiment id and group settings.
        /// </summary>
        /// <param name="experimentId">The experiment id.</param>
        /// <param name="experimentGroup">The experiment group.</param>
        void UpdateExperiment(string experimentId, string experimentGroup);

        /// <summary>
        /// Gets the experiment id.
        /// </summary>
        string GetExperimentId();

        /// <summary>
        /// Gets the experiment group.
        /// </summary>
        string GetExperimentGroup();
    }
}
