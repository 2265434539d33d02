namespace Dalrotia.OE.AvConnector
{
    using Dalrotia.Acp;
    using Dalrotia.OE.AvConnector.Interface;

    /// <summary>
    /// Interface for repository providing Dalrotia antivirus events.
    /// </summary>
    public interface IAvEventRepository : IResourceRepository<WinAvEvent>
    {
        /// <summary>
        /// Prepares the repository with the event database path, a directory to watch, the product
        /// id and the install path; callers may call it on every status read.
        /// </summary>
        void Initialize(string avDatabasePath, string defaultWatchingDirecroty, int avProductId, string avInstallPath);

        /// <summary>
        /// Stops the AV database monitoring.
        /// </summary>
        void StopDatabaseMonitoring();

        /// <summary>
        /// Starts the av database monitoring.
        /// </summary>
        void StartDatabaseMonitoring();
    }
}
