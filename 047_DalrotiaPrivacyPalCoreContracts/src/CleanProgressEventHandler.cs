/*
 * Callback signature for clean progress; each call passes a CleanerStatusResponse with counts and
 * progress.
 */
namespace Dalrotia.PrivacyPal.Core.Contracts
{
    public delegate void CleanProgressEventHandler(object sender, CleanerStatusResponse status);
}
