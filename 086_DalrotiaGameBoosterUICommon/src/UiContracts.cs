// The window contracts, setting-row styles and upgrade-page origins the UI code names (missing from the first commit).
namespace Dalrotia.GameBooster.UI.Common
{
    /// <summary>A dialog that is shown modally; true/false/null as WPF's Window.ShowDialog.</summary>
    public interface IShowDialog
    {
        bool? ShowDialog();
    }

    /// <summary>A window resolved by name from the container (DialogService).</summary>
    public interface IShow : IShowDialog, IHasOwner
    {
        object DataContext { get; set; }
        string Title { get; set; }
        double Top { get; set; }
        double Left { get; set; }
        double Width { get; set; }
        double Height { get; set; }
        void Show();
        void Close();
    }

    /// <summary>A file picker (WPF's OpenFileDialog members that the view models set and read).</summary>
    public interface IOpenFileDialog : IShowDialog
    {
        bool Multiselect { get; set; }
        string Filter { get; set; }
        bool DereferenceLinks { get; set; }
        string InitialDirectory { get; set; }
        string CurrentDirectory { get; }
        string[] FileNames { get; }
    }

    /// <summary>The buttons, icons and answers of the product's own message box (MessageBoxDialogViewModel).</summary>
    public enum MessageBoxButton { Ok, OK = Ok, YesNo, YesNoCancel, CancelOk }

    public enum MessageBoxImage { None, Error, Information, Warning, Question }

    public enum MessageBoxResult { None, Ok, Cancel, Yes, No }

    public enum SettingsParameterStyle
    {
        Checkbox,
        Combobox,
        CheckBoxEdit,
        Headline,
        Expander,
        Selector,
        DriveList,
        Button,
        PageDescription
    }

    /// <summary>Which feature sent the user to the upgrade page.</summary>
    public enum ShowUpgradeNowMessageOrigin
    {
        None,
        Unknown,
        LicenseExpiration,
        GameBoost,
        GameSettings,
        PredefinedApplications,
        AdvancedTools,
        BootBooster,
        BootGuard,
        DeviceOptimizer,
        EnergySaver,
        IdleOptimization,
        StartupGuard
    }
}
