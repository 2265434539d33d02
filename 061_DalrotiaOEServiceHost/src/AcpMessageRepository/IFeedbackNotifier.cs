/*
 * Lets FeedbackRepository reschedule the prompt and check the confirmation-dialog flag.
 */
using System;

namespace Dalrotia.OE.ServiceHost.AcpMessageRepository
{
    public interface IFeedbackNotifier
    {
        void StartTimer(TimeSpan interval);
        bool ShouldConfirmationDialogBeShown();
    }
}
