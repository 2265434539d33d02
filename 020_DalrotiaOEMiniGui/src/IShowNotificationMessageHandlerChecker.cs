namespace Dalrotia.OE.MiniGui
{
    /// <summary>
    /// This interface represents an object which returns true or false based on a predifined rule.
    /// </summary>
    public interface IShowNotificationMessageHandlerChecker
    {
        /// <summary>
        /// Returns whether the notification may be shown now.
        /// </summary>
        bool ShouldNotificationBeShown();
    }
}
