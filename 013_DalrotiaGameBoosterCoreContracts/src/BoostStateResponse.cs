/*
 * Reply describing the current boost: its state, the boosted game and that game's name, plus a
 * flag saying whether anything is left to restore.
 */
using System;

namespace Dalrotia.GameBooster.Core.Contracts
{
    [Serializable]
    public class BoostStateResponse : DefaultResponse
    {
        public BoostState BoostState { get; set; }
        public Game BoostedGame { get; set; }
        public string BoostedGameName { get; set; }
        public bool SomethingToRestore { get; set; }
    }
}
