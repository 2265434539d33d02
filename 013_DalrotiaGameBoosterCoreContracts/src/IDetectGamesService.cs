/*
 * Detects installed games and returns them as a game list reply.
 */
namespace Dalrotia.GameBooster.Core.Contracts
{
    public interface IDetectGamesService
    {
        GameListResponse DetectAllGames();
    }
}
