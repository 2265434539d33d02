/*
 * Contract for obtaining the general and context-menu feedback survey links.
 */
namespace Dalrotia.OE.WinCore
{
    public interface IFeedbackLinkProvider
    {
        string GetFeedbackLink();

        string GetContextMenuFeedbackLink();
    }
}
