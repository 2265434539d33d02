namespace Dalrotia.GameBooster.Core.Contracts
{
    public enum BoostState
    {
        /// <summary>
        /// Unknown is 0, the value of an unassigned BoostState.
        /// </summary>
        Unknown,
        Boosted,
        NotBoosted,
        Boosting,
        Restoring,
        CreatingNewRamDisk,
        Starting,
        // Added: the names the start service and view models use.
        Initialized,
        PreGameBoosting,
        PreGameBoosted,
        PreGameBoostFailure,
        PostGameRestored,
        Restored,
        Stopped,
        BOOSTED = Boosted,
        STARTING = Starting
    }
}
