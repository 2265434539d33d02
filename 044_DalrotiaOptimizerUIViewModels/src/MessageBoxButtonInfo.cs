/*
 * Describes one message-box button for binding: its automation id, its command, its caption and a
 * style held as object.
 */
namespace Dalrotia.Optimizer.UI.ViewModels
{
    using System.Windows.Input;

    public class MessageBoxButtonInfo
    {
        public string AutomationId { get; set; }

        public ICommand Command { get; set; }

        public string Content { get; set; }

        public object Style { get; set; }
    }
}
