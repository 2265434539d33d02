/*
 * Game catalogue operations: listing with optional search and favorite filtering, adding, removing
 * and saving games, and per-game updates passed by Id in args objects.
 */
namespace Dalrotia.GameBooster.Core.Contracts
{
    public interface IGameService
    {
        GameListResponse GetGames(bool searchNewGames = false, bool onlyFavorites = false);
       
        DefaultResponse AddGame(Game game);

        DefaultResponse RemoveGame(Game game);

        DefaultResponse SaveGame(Game game);

        DefaultResponse SetFavorite(GameSetFavoriteArgs args);

        DefaultResponse SetUseRamDisk(GameSetUseRamDiskArgs args);

        DefaultResponse SetRamDisk(GameSetRamDiskArgs args);

        DirsResponse GetInstallLocations();

        DefaultResponse SetOptimization(GameSetOptimizationArgs args);

        DefaultResponse SetLastPlayed(Game game);

        /// <summary>
        /// Unlike the other members, this returns a bare long instead of a response object.
        /// </summary>
        long UpdateGameSize(Game game, bool forceUpdate);
    }
}
