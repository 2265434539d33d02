/*
 * Contract for opening the feedback page, implemented by FeedbackReporter.
 */
namespace Dalrotia.OE.UiCore
{
    public interface IFeedbackReporter
    {
        void OpenFeedbackPage();
    }
}
