using System;

namespace Dalrotia.Spotlight.Bootstrapper.ViewModels.Uninstallation
{
    /// <summary>
    ///     States the user feedback may be in.
    /// </summary>
    public enum FeedbackState
    {
        /// <summary>
        ///     Ready for further event processing or close.
        /// </summary>
        Shown,

        /// <summary>
        ///     Feedback was provided and thus sent / stored.
        /// </summary>
        Sent,

        /// <summary>
        ///     Feedback was intentionally skipped.
        /// </summary>
        Skipped
    }

    /// <summary>
    ///     Handles sending the uninstall feedback to the event tracking.
    ///     The sending of the feedback can be skipped silently.
    /// </summary>
    /// 
    /// <threadsafety static="true" instance="false" />
    internal interface IFeedback : IDisposable
    {
        /// <summary>
        ///     Gets / Sets the selected uninstall reason from the feedback form.
        /// </summary>
        Reason Reason { get; set; }

        /// <summary>
        ///     Gets / Sets the user comments.
        /// </summary>
        string Comments { get; set; }

        /// <summary>
        ///     Gets the sending type of the feedback after sent.
        /// </summary>
        FeedbackType? SentType { get; }

        /// <summary>
        ///     Gets the actual state.
        /// </summary>
        FeedbackState State { get; }

        /// <summary>
        ///     Gets the sent date of the feedback after sent.
        /// </summary>
        DateTime? SentDate { get; }

        /// <summary>
        ///     Sends the feedback to the infrastructure.
        /// </summary>
        /// 
        /// <threadsafety static="true" instance="true"/>
        /// 
        /// <param name="feedbackType">Way how the feedback was sent.</param>
        /// 
        /// <returns>If send is successful, <c>true</c>. If the feedback was sent or skipped already, <c>false</c>.</returns>
        bool Send(FeedbackType feedbackType);

        /// <summary>
        ///     Marks the feedback as skipped.
        /// </summary>
        /// 
        /// <threadsafety static="true" instance="true"/>
        /// 
        /// <returns>If skipping is successful, <c>true</c>. If the feedback was sent or skipped already, <c>false</c>.</returns>
        bool Skip();

        /// <summary>
        ///     Waits until send/skip was done.
        /// </summary>
        /// <param name="timeout">Timeout to wait.</param>
        /// <returns>True if sent/skip finished in time. Otherwise False.</returns>
        bool WaitForCompletion(TimeSpan timeout);
    }
}
