/*
 * Boost option that closes background applications for a given game and restores them, reporting
 * progress through ProgressChanged.
 */
using System.ComponentModel;

namespace Dalrotia.GameBooster.Core.Contracts
{
    public interface IBackgroundApplicationService : IBoostable
    {
        DefaultResponse CloseBackgroundApps(Game game);

        DefaultResponse RestoreApps();

        event ProgressChangedEventHandler ProgressChanged;
    }
}
