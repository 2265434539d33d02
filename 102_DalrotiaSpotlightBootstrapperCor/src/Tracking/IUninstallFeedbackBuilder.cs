/*
 * Declares how an UninstallFeedbackPayload is built from AarrrEventTracker's nested backend data
 * plus the comment text.
 */
using Dalrotia.Spotlight.Bootstrapper.Core.Helper;

namespace Dalrotia.Spotlight.Bootstrapper.Core.Tracking
{
    public interface IUninstallFeedbackBuilder
    {
        UninstallFeedbackPayload BuildPayload(
            AarrrEventTracker.AarrrBackendData aarrrBackendData, string comments);
    }
}
