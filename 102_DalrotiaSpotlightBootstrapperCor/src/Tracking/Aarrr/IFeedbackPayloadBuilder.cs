/*
 * Builds a FeedbackPayload from a reason, its index and comments.
 */
namespace Dalrotia.Spotlight.Bootstrapper.Core.Tracking.Aarrr
{
    public interface IFeedbackPayloadBuilder
    {
        FeedbackPayload BuildPayload(string reason, int reasonIndex, string comments);
    }
}
