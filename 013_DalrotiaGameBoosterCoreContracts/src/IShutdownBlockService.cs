/*
 * Creates a shutdown block from ShutdownBlockArgs, removes it, and reports whether one is active.
 */
namespace Dalrotia.GameBooster.Core.Contracts
{
    public interface IShutdownBlockService
    {
        DefaultResponse CreateShutdownBlock(ShutdownBlockArgs args);

        DefaultResponse RemoveShutdownBlock();

        bool IsShutdownBlocked();
    }
}
