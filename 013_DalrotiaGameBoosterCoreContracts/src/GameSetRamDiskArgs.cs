/*
 * Argument for IGameService.SetRamDisk: the game's Id, its RAM-disk path and whether a RAM disk is
 * available.
 */
using System;

namespace Dalrotia.GameBooster.Core.Contracts
{
    [Serializable]
    public class GameSetRamDiskArgs
    {
        public long Id { get; set; }
        public string PathRamDisk { get; set; }
        public bool RamDiskAvailable { get; set; }
    }
}
