/*
 * Argument for IGameService.SetUseRamDisk: the game's Id and the new flag.
 */
using System;

namespace Dalrotia.GameBooster.Core.Contracts
{
    [Serializable]
    public class GameSetUseRamDiskArgs
    {
        public long Id { get; set; }
        public bool Value { get; set; }
    }
}
