/*
 * Message carrying a taskbar progress state and value for the window's taskbar button.
 */
using System.Windows.Shell;

namespace Dalrotia.Optimizer.UI.Common.Messaging
{
    public class WindowProgressMessage
    {
        public TaskbarItemProgressState ProgressState { get; set; }
        public double ProgressValue { get; set; }
    }
}
