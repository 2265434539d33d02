// The contract StartGameService implements and the games view model calls (missing from the first commit).
namespace Dalrotia.GameBooster.Core.Contracts
{
    public interface IStartGameService
    {
        DefaultResponse StartGame(Game game, bool restoreAutomatically = true);
        DefaultResponse CancelRunningGameCheck();
        DefaultResponse GameExists(Game game);
    }
}
