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
        // The names the start service and view models use.
        PreGameBoosting,
        PreGameBoosted,
        PreGameBoostFailure,
        PostGameRestored,
        Stopped,
        BOOSTED = Boosted,
        STARTING = Starting,
        Initialized = Boosted, // the games page's names for the states the host sets
        Restored = Restoring
    }
}
