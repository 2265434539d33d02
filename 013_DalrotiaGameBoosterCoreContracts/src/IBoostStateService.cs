/*
 * Holds the boost state. GetBoostState reads it, UpdateBoostState changes it and can be told the
 * app is shutting down, and BoostStateChanged signals changes.
 */
using System;

namespace Dalrotia.GameBooster.Core.Contracts
{
    public interface IBoostStateService
    {
        BoostStateResponse GetBoostState();

        DefaultResponse UpdateBoostState(BoostState boostState, bool appIsShuttingDown =false);

        Game BoostedGame { get; set; }
        bool AppIsShuttingDown { get; set; }
        BoostableStatesResponse GetBoostables();
        event EventHandler BoostStateChanged;
    }
}
