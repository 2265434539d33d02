/*
 * Message carrying a flag for whether a dialog is open.
 */
namespace Dalrotia.Optimizer.UI.Common.Messaging
{
    public class DialogMessage
    {
        public bool DialogIsOpen { get; set; }
    }
}
