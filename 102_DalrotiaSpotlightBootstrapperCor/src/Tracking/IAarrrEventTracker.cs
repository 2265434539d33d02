/*
 * Declares one operation that takes free-text uninstall feedback comments.
 */
namespace Dalrotia.Spotlight.Bootstrapper.Core.Tracking
{

    public interface IAarrrEventTracker
    {
        void UninstallFeedback(string comments);
    }
}
