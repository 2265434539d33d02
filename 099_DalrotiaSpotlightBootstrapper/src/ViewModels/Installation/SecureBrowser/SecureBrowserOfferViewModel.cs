/*
 * Backs the secure browser offer screen with two toggles, both on by default. Each change is
 * recorded as a tracked toggle event before the bound value is updated. PersistInstallDecision
 * maps the two toggles to a single install behavior and writes it to the install decision store.
 * Nothing is stored until that method is called.
 */
using Dalrotia.Spotlight.Bootstrapper.Core.Helper.SecureBrowser;
using Dalrotia.Spotlight.Bootstrapper.Engine.Tracking;


namespace Dalrotia.Spotlight.Bootstrapper.ViewModels.Installation.SecureBrowser;

internal sealed class SecureBrowserOfferViewModel : ViewModelBase, ISecureBrowserOfferViewModel
{
    private readonly IInstallDecision _installDecision;
    private readonly IEventTracker _eventTracker;

    private bool _enableInstallation = true;
    private bool _makeDefaultBrowser = true;

    public SecureBrowserOfferViewModel(IInstallDecision installDecision, IEventTracker eventTracker)
    {
        _installDecision = installDecision;
        _eventTracker = eventTracker;
    }

    public bool EnableInstallation
    {
        get => _enableInstallation;
        set
        {
            // The event is tracked before SetProperty runs, and it is sent on every set, even when
            // the new value equals the current one.
            _eventTracker.ToggleButtonClick("install secure browser",
                value ? ToggleButtonState.On : ToggleButtonState.Off);
            
            SetProperty(ref _enableInstallation, value);
        }
    }

    public bool MakeDefaultBrowser
    {
        get => _makeDefaultBrowser;
        set
        {
            _eventTracker.ToggleButtonClick("make secure browser default",
                value ? ToggleButtonState.On : ToggleButtonState.Off);
            
            SetProperty(ref _makeDefaultBrowser, value);
        }
    }

    public void PersistInstallDecision()
    {
        _installDecision.Set(GetInstallDecision());
    }

    /// <summary>
    /// The install toggle takes priority over the default toggle. For example, install off with
    /// default on still yields DontInstallSecureBrowser.
    /// </summary>
    private InstallBehavior GetInstallDecision()
    {
        if (!EnableInstallation)
        {
            return InstallBehavior.DontInstallSecureBrowser;
        }

        if (!MakeDefaultBrowser)
        {
            return InstallBehavior.InstallSecureBrowser;
        }
        return InstallBehavior.InstallSecureBrowserAndSetToDefault;
    }
}
