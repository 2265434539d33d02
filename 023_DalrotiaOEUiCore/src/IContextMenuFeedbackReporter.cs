namespace Dalrotia.OE.UiCore
{
    /// <summary>
    ///     defines a context menu feedback reporter
    /// </summary>
    public interface IContextMenuFeedbackReporter
    {
        /// <summary>
        ///     Opens a web browser or an mail client to send feedback
        /// </summary>
        void OpenFeedbackPage();
    }
}
