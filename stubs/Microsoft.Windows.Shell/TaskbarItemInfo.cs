// Replacement for the WPF Shell Integration Library (Microsoft.Windows.Shell): its TaskbarItemInfo is the one
// .NET 4 took into PresentationFramework (System.Windows.Shell, Window.TaskbarItemInfo), which does the work.
namespace Microsoft.Windows.Shell
{
    public enum TaskbarItemProgressState { None, Indeterminate, Normal, Error, Paused }

    /// <summary>The window's taskbar button: its progress state and value (0 to 1).</summary>
    public sealed class TaskbarItemInfo
    {
        private readonly System.Windows.Shell.TaskbarItemInfo _info;

        public TaskbarItemInfo() : this(new System.Windows.Shell.TaskbarItemInfo()) { }

        private TaskbarItemInfo(System.Windows.Shell.TaskbarItemInfo info) { _info = info; }

        public TaskbarItemProgressState ProgressState
        {
            get => (TaskbarItemProgressState)_info.ProgressState;
            set => _info.ProgressState = (System.Windows.Shell.TaskbarItemProgressState)value;
        }

        public double ProgressValue { get => _info.ProgressValue; set => _info.ProgressValue = value; }

        public static TaskbarItemInfo GetTaskbarItemInfo(System.Windows.Window window) =>
            window.TaskbarItemInfo == null ? null : new TaskbarItemInfo(window.TaskbarItemInfo);

        public static void SetTaskbarItemInfo(System.Windows.Window window, TaskbarItemInfo info) => window.TaskbarItemInfo = info?._info;
    }
}
