/*
 * Allows tracking, and sends uninstall feedback with a reason, its index and comments.
 */
namespace Dalrotia.Spotlight.Bootstrapper.Core.Tracking.Aarrr
{
    public interface IAarrrEventTracker
    {
        void AllowTracking();

        void UninstallFeedback(string reason, int reasonIndex, string comments);
    }
}
