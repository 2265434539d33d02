// The wizard's view-model layer, navigation, messaging and dialog contracts, its flows and
// main window model; the first commit's pages and services use these but do not declare them.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Forms;
using System.Windows.Input;
using Dalrotia.Spotlight.Bootstrapper.Core.Translation;
using Dalrotia.Spotlight.Bootstrapper.Flows;
using Dalrotia.Spotlight.Bootstrapper.Helper;
using Dalrotia.Spotlight.Bootstrapper.Helper.Dialog;
using Dalrotia.Spotlight.Bootstrapper.ProductLabel.Common.Interfaces;
using Dalrotia.Spotlight.Bootstrapper.Services.Navigation;
using Dalrotia.Spotlight.Bootstrapper.ViewModels;
using DryIoc;
using DryIocAttributes;
using Microsoft.Windows.Shell;
using ExportEx = DryIocAttributes.ExportExAttribute;
using IContainer = DryIoc.IContainer;

namespace Dalrotia.Spotlight.Bootstrapper.ViewModels
{
    /// <summary>Raises PropertyChanged for the properties its subclasses set.</summary>
    public abstract class BindableBase : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected bool SetProperty<T>(ref T field, T value, [CallerMemberName] string propertyName = null)
        {
            if (EqualityComparer<T>.Default.Equals(field, value))
                return false;
            field = value;
            OnPropertyChanged(propertyName);
            return true;
        }

        protected void OnPropertyChanged([CallerMemberName] string propertyName = null) =>
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));

        protected void RaisePropertyChanged([CallerMemberName] string propertyName = null) => OnPropertyChanged(propertyName);
    }

    /// <summary>A wizard page; the main window shows it in the size it asks for.</summary>
    public abstract class ViewModelBase : BindableBase
    {
        public ViewSize ViewSize { get; protected set; }
    }

    public enum ViewSize { Big, Small }

    public enum Icon { Error, Info }

    /// <summary>Where a repair was started: the repair page or the uninstall page's offer.</summary>
    public enum RepairSource { Normal, Uninstallation }

    public interface INavigationAware
    {
        void OnNavigatedTo(NavigationRequestedEventArgs args);
        void OnNavigatedFrom();
    }

    /// <summary>A page that may forbid leaving it (the main window then ignores navigation requests).</summary>
    public interface INavigationSource
    {
        bool IsNavigatingAwayAllowed { get; }
    }

    /// <summary>A page that handles the window's close button itself.</summary>
    public interface IClosable
    {
        void Close();
    }

    /// <summary>A page during which the window can't be closed.</summary>
    public interface INonClosable { }

    /// <summary>A page that asks a yes/no question (the cancel confirmation) and gets the answer back.</summary>
    public interface IDialogResultAware
    {
        event EventHandler<ShowDialogRequestedEventArgs> ShowDialogRequested;
        void InterpretDialogResult(DialogResult result);
    }

    public interface IWindowTitle
    {
        string Text { get; }
    }

    /// <summary>The main window: its title and the page the navigation service asked for.</summary>
    [ExportEx(typeof(MainWindowViewModel))]
    public sealed class MainWindowViewModel : ViewModelBase
    {
        private readonly IViewModelLocator _locator;
        private ViewModelBase _current;

        public MainWindowViewModel(INavigationService navigationService, IViewModelLocator locator, IWindowTitle windowTitle)
        {
            _locator = locator;
            Title = windowTitle.Text;
            navigationService.OnNavigateRequested += (s, e) => Navigate(e);
        }

        public string Title { get; }

        public ViewModelBase Current { get => _current; private set => SetProperty(ref _current, value); }

        public void Navigate(NavigationRequestedEventArgs args)
        {
            if (_current is INavigationSource source && !source.IsNavigatingAwayAllowed)
                return;
            (_current as INavigationAware)?.OnNavigatedFrom();
            var next = _locator.Locate(args.TargetViewModel);
            (next as INavigationAware)?.OnNavigatedTo(args);
            Current = next;
        }

        /// <summary>False keeps the window open: the page has its own close handling or can't be closed now.</summary>
        public bool CanClose()
        {
            if (_current is INonClosable)
                return false;
            if (_current is IClosable closable)
            {
                closable.Close();
                return false;
            }
            return true;
        }
    }
}

namespace Dalrotia.Spotlight.Bootstrapper.ViewModels.Uninstallation
{
    public enum FeedbackType { Quick, Complete }

    internal interface IReasonFactory
    {
        Reason DefaultReason { get; }
        Reason[] Create();
    }
}

namespace Dalrotia.Spotlight.Bootstrapper.ViewModels.Installation
{
    /// <summary>What the user chose when the download stalled: go on waiting (Continue) or not.</summary>
    public enum ContinueDeploymentDecision { Continue, Cancel }

    internal interface IInstallProgressModel : INotifyPropertyChanged
    {
        int Progress { get; }
    }
}

namespace Dalrotia.Spotlight.Bootstrapper.Services.Navigation
{
    public interface INavigationService
    {
        event EventHandler<NavigationRequestedEventArgs> OnNavigateRequested;
        void NavigateTo<TViewModel>() where TViewModel : ViewModelBase;
        void NavigateTo<TViewModel>(object extraData) where TViewModel : ViewModelBase;
        INavigationContext NavigateTo<TViewModel>(TimeSpan navigateAfter, TimeSpan delayAfterUserActionCompleted) where TViewModel : ViewModelBase;
    }

    public interface INavigationContext
    {
        void Start();
        void Cancel();
    }

    public interface INavigationTimer
    {
        event EventHandler<EventArgs> Elapsed;
        void Start();
        void Stop();
    }

    public interface IDelayedNavigationContextFactory
    {
        INavigationContext Create<TViewModel>(TimeSpan navigateAfter, TimeSpan delayAfterUserActionCompleted, INavigationService navigationService)
            where TViewModel : ViewModelBase;
    }
}

namespace Dalrotia.Spotlight.Bootstrapper.Services.Messaging
{
    public interface IMessagingService
    {
        void Subscribe<TMessage>(Action<TMessage> action) where TMessage : Message;
        void Publish<TMessage>(TMessage message) where TMessage : Message;
    }
}

namespace Dalrotia.Spotlight.Bootstrapper.Helper
{
    public enum AppStatus { Running, Exited }

    public interface IDispatcher
    {
        void Invoke(Action action);
    }

    public interface ISetForegroundWindowLock
    {
        void Start();
        void Stop();
    }

    public interface IViewModelLocator
    {
        ViewModelBase Locate(Type viewModelType);
        MainWindowViewModel MainWindowViewModel { get; }
    }

    public interface IMainWindowHelper
    {
        AppStatus AppStatus { get; }
        void Close(ExitCode exitCode);
        void SetWindowState(WindowState windowState);
        void AwaitWindowsUiSubsystem(TimeSpan timeout);
        void SetTaskbarState(TaskbarItemProgressState progressState, double progress);
        void SetState(TaskbarItemProgressState state);
        void LockSetForegroundWindow();
        void UnlockSetForegroundWindow();
    }
}

namespace Dalrotia.Spotlight.Bootstrapper.Translation
{
    public interface ITranslationManager
    {
        string Translate(string key);
        string TranslateFormat(string key, params object[] args);
        string TranslateToEnglish(string key);
    }

    /// <summary>The product label's texts in the user's language, else in English, else the key itself.</summary>
    [ExportEx(typeof(ITranslationManager))]
    public sealed class TranslationManager : ITranslationManager
    {
        private readonly ICurrentCultureProvider _cultureProvider;
        private readonly ITranslationProvider _translationProvider;

        public TranslationManager(ICurrentCultureProvider cultureProvider, ITranslationProvider translationProvider)
        {
            _cultureProvider = cultureProvider;
            _translationProvider = translationProvider;
        }

        public string Translate(string key) => _translationProvider.Translate(key, _cultureProvider.GetCultureInfo()) ?? TranslateToEnglish(key);

        public string TranslateToEnglish(string key) => _translationProvider.Translate(key, new CultureInfo("en")) ?? key;

        public string TranslateFormat(string key, params object[] args) => string.Format(Translate(key), args);
    }
}

namespace Dalrotia.Spotlight.Bootstrapper.Commands
{
    public interface IRetryDeploymentCommand : ICommand
    {
        void Reset();
    }

    public interface IOpenDotNetUpdateUrlCommand : ICommand { }

    /// <summary>Retries the installation once per error page visit.</summary>
    [ExportEx(typeof(IRetryDeploymentCommand))]
    internal sealed class RetryDeploymentCommand : IRetryDeploymentCommand
    {
        private readonly IInstallationFlow _installationFlow;
        private bool _used;

        public RetryDeploymentCommand(IInstallationFlow installationFlow) { _installationFlow = installationFlow; }

        public event EventHandler CanExecuteChanged;

        public bool CanExecute(object parameter) => !_used;

        public void Execute(object parameter)
        {
            _used = true;
            CanExecuteChanged?.Invoke(this, EventArgs.Empty);
            _installationFlow.Retry();
        }

        public void Reset()
        {
            _used = false;
            CanExecuteChanged?.Invoke(this, EventArgs.Empty);
        }
    }

    /// <summary>Opens Windows Update, where the .NET updates the install needs come from.</summary>
    [ExportEx(typeof(IOpenDotNetUpdateUrlCommand))]
    internal sealed class OpenDotNetUpdateUrlCommand : RelayCommand, IOpenDotNetUpdateUrlCommand
    {
        public OpenDotNetUpdateUrlCommand(IDefaultBrowserLauncher browserLauncher)
            : base(_ => browserLauncher.Open(new Uri("ms-settings:windowsupdate"))) { }
    }
}

namespace Dalrotia.Spotlight.Bootstrapper.Flows
{
    /// <summary>How the chosen action runs: with the wizard (UiFlow) or without a window (SilentFlow).</summary>
    public interface IFlow
    {
        ExitCode Run();
    }

    internal sealed class SilentFlow : IFlow
    {
        private readonly IContainer _container;

        public SilentFlow(IContainer container) { _container = container; }

        public ExitCode Run() => Program.Run(_container);
    }

    /// <summary>The wizard: the main window shows the welcome page (or the repair page) and the pages navigate on.</summary>
    internal sealed class UiFlow : IFlow
    {
        private readonly IContainer _container;

        public UiFlow(IContainer container) { _container = container; }

        public ExitCode Run()
        {
            var verdict = _container.Resolve<IActionValidator>().VerifyAction();
            if (verdict != ExitCode.Success)
                return verdict;
            var app = new App();
            var model = _container.Resolve<MainWindowViewModel>();
            var repair = _container.Resolve<Core.Helper.IProgramOptions>().Action == Core.Helper.BootstrapperAction.BeginRepair;
            model.Navigate(repair ? NavigationRequestedEventArgs.Create<ViewModels.Repair.ReinstallViewModel>()
                : NavigationRequestedEventArgs.Create<ViewModels.Installation.WelcomeViewModel>());
            return (ExitCode)app.Run(new MainWindow { DataContext = model });
        }
    }
}

namespace Dalrotia.Spotlight.Bootstrapper.Extensions
{
    public static class ListExtensions
    {
        /// <summary>Fisher-Yates shuffle in place.</summary>
        public static void Shuffle<T>(this IList<T> list, Random random)
        {
            for (var i = list.Count - 1; i > 0; i--)
            {
                var j = random.Next(i + 1);
                (list[i], list[j]) = (list[j], list[i]);
            }
        }
    }
}

namespace Dalrotia.Spotlight.Bootstrapper.ViewModels.Repair
{
    /// <summary>The repair finished: done, or done with a restart to come; closing ends the run.</summary>
    [ExportEx(typeof(RepairDoneViewModel))]
    internal sealed class RepairDoneViewModel : ViewModelBase, INavigationAware, IClosable
    {
        public enum ViewState { Success, Restart }

        private readonly IMainWindowHelper _mainWindowHelper;
        private ViewState _state;

        public RepairDoneViewModel(IMainWindowHelper mainWindowHelper) { _mainWindowHelper = mainWindowHelper; }

        public ViewState State { get => _state; private set => SetProperty(ref _state, value); }

        public void OnNavigatedTo(NavigationRequestedEventArgs args) => State = args?.ExtraData as ViewState? ?? ViewState.Success;

        public void OnNavigatedFrom() { }

        public void Close() => _mainWindowHelper.Close(State == ViewState.Restart ? ExitCode.RestartRequired : ExitCode.Success);
    }

    /// <summary>The repair failed with the engine's result; closing ends the run as a failure.</summary>
    [ExportEx(typeof(RepairErrorViewModel))]
    internal sealed class RepairErrorViewModel : ViewModelBase, INavigationAware, IClosable
    {
        private readonly IMainWindowHelper _mainWindowHelper;
        private Engine.EngineOperationResult _result;

        public RepairErrorViewModel(IMainWindowHelper mainWindowHelper) { _mainWindowHelper = mainWindowHelper; }

        public Engine.EngineOperationResult Result { get => _result; private set => SetProperty(ref _result, value); }

        public void OnNavigatedTo(NavigationRequestedEventArgs args) => Result = args?.ExtraData as Engine.EngineOperationResult? ?? Engine.EngineOperationResult.RepairFailed;

        public void OnNavigatedFrom() { }

        public void Close() => _mainWindowHelper.Close(ExitCode.Failure);
    }
}

namespace Dalrotia.Spotlight.Bootstrapper.ViewModels.Uninstallation
{
    /// <summary>Runs the uninstall service and shows its progress; the window closes with its result.</summary>
    [ExportEx(typeof(UninstallProgressViewModel))]
    internal sealed class UninstallProgressViewModel : ViewModelBase, INavigationAware, INonClosable
    {
        private readonly Services.Uninstallation.IUninstallService _uninstallService;
        private readonly IMainWindowHelper _mainWindowHelper;
        private readonly IDispatcher _dispatcher;
        private int _progress;

        public UninstallProgressViewModel(Services.Uninstallation.IUninstallService uninstallService, IMainWindowHelper mainWindowHelper, IDispatcher dispatcher)
        {
            _uninstallService = uninstallService;
            _mainWindowHelper = mainWindowHelper;
            _dispatcher = dispatcher;
            _uninstallService.ProgressChanged += (s, e) => _dispatcher.Invoke(() => Progress = e.Progress);
            _uninstallService.Finished += (s, e) => _mainWindowHelper.Close(e.EngineOperationResult == Engine.EngineOperationResult.Success
                ? (e.RestartRequired ? ExitCode.RestartRequired : ExitCode.Success) : ExitCode.Failure);
        }

        public int Progress { get => _progress; private set => SetProperty(ref _progress, value); }

        public void OnNavigatedTo(NavigationRequestedEventArgs args) => _uninstallService.StartAsync();

        public void OnNavigatedFrom() { }
    }
}

namespace Dalrotia.Spotlight.Bootstrapper
{
    /// <summary>The WPF application of the wizard (App.xaml).</summary>
    public partial class App : System.Windows.Application
    {
        public App() => InitializeComponent();
    }

    /// <summary>The wizard's window: the current page in its view, closing asks the page first.</summary>
    public partial class MainWindow : Window
    {
        public MainWindow() => InitializeComponent();

        protected override void OnClosing(CancelEventArgs e)
        {
            e.Cancel = DataContext is MainWindowViewModel model && !model.CanClose();
            base.OnClosing(e);
        }
    }
}
