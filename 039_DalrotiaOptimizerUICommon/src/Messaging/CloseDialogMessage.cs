/*
 * Message closing a dialog with the MessageBoxResult it should report.
 */
using System.Windows;

namespace Dalrotia.Optimizer.UI.Common.Messaging
{
    public class CloseDialogMessage
    {
        public MessageBoxResult Result { get; set; }
    }
}
