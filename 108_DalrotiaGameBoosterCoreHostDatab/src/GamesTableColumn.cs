/*
 * Names the games table's 22 columns with explicit values from 0 to 21.
 */
namespace Dalrotia.GameBooster.Core.Host.Database
{
    public enum GamesTableColumn
    {
        /// <summary>
        /// The values run one after another, so a member inserted mid-list would shift every later
        /// value.
        /// </summary>
        Id = 0,
        Name = 1,
        Publisher = 2,
        ExecutablePath = 3,
        FolderPath = 4,
        GameSize = 5,
        LastPlayed = 6,
        PathSaveGames = 7,
        PathIcon = 8,
        UiConfig = 9,
        PathRamDisk = 10,
        UseRamDisk = 11,
        IsFavorite = 12,
        RamDiskAvailable = 13,
        StartMode = 14,
        LauncherId = 15,
        IsOptimized = 16,
        LastOptimization = 17,
        ExtraRamDiskSpace = 18,
        PercentMinFreeRam = 19,
        DisplayName = 20,
        SizeTimestamp = 21
    }
}
