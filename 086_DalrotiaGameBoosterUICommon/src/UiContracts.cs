// Added: the window contracts, setting-row styles and upgrade-page origins the UI code names (missing from the first commit).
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

    public enum SettingsParameterStyle
    {
        Checkbox,
        Combobox,
        CheckBoxEdit,
        Headline,
        Expander,
        Selector,
        DriveList,
        Button
    }

    /// <summary>Which feature sent the user to the upgrade page.</summary>
    public enum ShowUpgradeNowMessageOrigin
    {
        None,
        Unknown,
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
