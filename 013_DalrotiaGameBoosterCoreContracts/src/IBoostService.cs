using System.ComponentModel;

namespace Dalrotia.GameBooster.Core.Contracts
{
    /// <summary>
    /// Boost returns a BoostResponse so failures carry a BoostError. Restore and Cancel return only
    /// an EResponse.
    /// </summary>
    public interface IBoostService
    {
        /// <summary>
        /// Boost game with options enabled
        /// </summary>
        /// <param name="game"></param>
        /// <param name="shutdownBlockReason"></param>
        /// <returns></returns>
        BoostResponse Boost(Game game, string shutdownBlockReason ="");

        /// <summary>
        /// Restore game with options enabled
        /// </summary>
        /// <returns></returns>
        DefaultResponse Restore(Game game, bool appIsShutingDown = false);

        DefaultResponse Cancel();

        /// <summary>
        /// Gets Progress updates
        /// </summary>
        /// <returns></returns>
        event ProgressChangedEventHandler ProgressChanged;

        
        /// <summary>
        /// Gets Current progress
        /// </summary>
        /// <returns></returns>
        int GetProgress();

    
    }
}
