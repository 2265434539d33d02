/*
 * Describes one message box button: its command, content, style and automation id.
 */
namespace Dalrotia.SystemSpeedup.UI.ViewModels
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
