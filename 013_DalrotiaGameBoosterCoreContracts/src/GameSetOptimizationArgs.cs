/*
 * Argument for IGameService.SetOptimization: the game's Id, its optimized flag and the time it was
 * last optimized.
 */
using System;

namespace Dalrotia.GameBooster.Core.Contracts
{
    [Serializable]
    public class GameSetOptimizationArgs
    {
        public long Id { get; set; }
        public bool IsOptimized { get; set; }
        public DateTime LastOptimization { get; set; }
    }
}
