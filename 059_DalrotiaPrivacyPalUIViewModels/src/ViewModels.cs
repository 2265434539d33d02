// The view models and dialog contracts the PrivacyPal view models, views and app reach and no first-commit
// file declares (the shell, the message box, the shredder's progress page, the language row), written from their
// callers after the Optimizer (044) and SystemSpeedup (140) copies.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Windows.Input;
using System.Windows.Threading;
using Dalrotia.PrivacyPal.Core.CommonUtils;
using Dalrotia.PrivacyPal.Core.Contracts;
using Dalrotia.PrivacyPal.Infractructure.Presentation.ViewModel;
using Dalrotia.PrivacyPal.Infrastructure.Presentation;
using Dalrotia.PrivacyPal.UI.Common;
using Dalrotia.PrivacyPal.UI.Resources.Text;
using Microsoft.Practices.Unity;

namespace Dalrotia.PrivacyPal.UI.Common
{
    /// <summary>Tells the main window that a message box opened or closed (it dims its content meanwhile).</summary>
    public class DialogMessage { public bool DialogIsOpen { get; set; } }

    /// <summary>Closes the open message box with Result.</summary>
    public class CloseDialogMessage { public MessageBoxResult Result { get; set; } }
}

namespace Dalrotia.PrivacyPal.UI.ViewModels
{
    /// <summary>The message box's buttons; the values are Win32's MB_ flags (None shows no button).</summary>
    public enum MessageBoxButton { OK = 0, OKCancel = 1, YesNo = 4, None = 8 }

    /// <summary>The message box's icons; the values are Win32's MB_ICON flags.</summary>
    public enum MessageBoxImage { None = 0, Error = 16, Question = 32, Warning = 48, Information = 64 }

    /// <summary>The product's message box; true for Yes/OK, false for No/Cancel/Close, null when undecided.</summary>
    public interface IMessageBox
    {
        bool? Show(string messageBoxText);
        bool? Show(string messageBoxText, MessageBoxButton button, MessageBoxImage icon);
        bool? Show(string messageBoxText, MessageBoxButton button, MessageBoxImage icon, object customContent);
        bool? Show(string messageBoxText, MessageBoxButton button, MessageBoxImage icon, MessageBoxResult defaultResult, object customContent = null);
        bool? Show(object owner, string messageBoxText, MessageBoxButton button, MessageBoxImage icon);
    }

    /// <summary>The message box shown inside the main window: ShowDialog blocks until a button or a
    /// CloseDialogMessage sets Result.</summary>
    public class MessageBoxDialogViewModel : ViewModel2
    {
        /// <summary>
        /// Exists only while ShowDialog waits; otherwise null, so a close outside a dialog just
        /// sets Result.
        /// </summary>
        private ManualResetEvent _closeEvent;

        public string Text { get; private set; }
        public MessageBoxButton Button { get; private set; }
        public MessageBoxImage Icon { get; private set; }
        public object CustomContent { get; private set; }
        public bool HasCustomContent => CustomContent != null;
        public MessageBoxResult Result { get; set; }

        public ICommand OkCommand => GetCommand("OkCommand", () => SetResultAndClose(MessageBoxResult.OK));
        public ICommand YesCommand => GetCommand("YesCommand", () => SetResultAndClose(MessageBoxResult.Yes));
        public ICommand NoCommand => GetCommand("NoCommand", () => SetResultAndClose(MessageBoxResult.No));
        public ICommand CancelCommand => GetCommand("CancelCommand", () => SetResultAndClose(MessageBoxResult.Cancel));

        /// <summary>
        /// Result goes back to None for the new dialog. HasCustomContent is notified by name
        /// because it has no setter of its own.
        /// </summary>
        public void Init(string text, MessageBoxButton button, MessageBoxImage icon, object customContent)
        {
            Text = text;
            Button = button;
            Icon = icon;
            CustomContent = customContent;
            Result = MessageBoxResult.None;
            foreach (var name in new[] { "Text", "Button", "Icon", "CustomContent", "HasCustomContent" })
                Update(name);
        }

        /// <summary>
        /// WaitOne blocks the calling thread, so the wait can only end through a command or
        /// CloseDialogMessage handled on some other thread.
        /// </summary>
        public MessageBoxResult ShowDialog()
        {
            _closeEvent = new ManualResetEvent(false);
            // The open message goes out before the wait and the closed one after it, so the window
            // is dimmed exactly while the dialog is pending.
            Messenger.Default.Send(new DialogMessage { DialogIsOpen = true });
            _closeEvent.WaitOne();
            // Disposed and nulled so a later button press or close message finds no event and only
            // sets Result.
            _closeEvent.Dispose();
            _closeEvent = null;
            Messenger.Default.Send(new DialogMessage { DialogIsOpen = false });
            return Result;
        }

        protected override void OnContainerSet()
        {
            base.OnContainerSet();
            // Every CloseDialogMessage closes whichever dialog is waiting, with the result the
            // message carries.
            Messenger.Default.Register<CloseDialogMessage>(this, HandleCloseDialogMessage);
        }

        private void HandleCloseDialogMessage(CloseDialogMessage msg) => SetResultAndClose(msg.Result);

        /// <summary>
        /// Result is written before the event is set, so ShowDialog returns the new value.
        /// </summary>
        private void SetResultAndClose(MessageBoxResult result)
        {
            Result = result;
            _closeEvent?.Set();
        }
    }

    /// <summary>The main window's shell: the page shown in its content area and what its menu allows.</summary>
    public class MainWindowViewModel : ProxyViewModel
    {
        private bool _blockMainMenu;
        /// <summary>
        /// Page switching and the help menu start enabled, and the main menu starts unblocked.
        /// </summary>
        private bool _switchingPagesIsEnabled = true;
        private bool _helpMenuEnabled = true;

        public MainWindowViewModel() { Name = "MainWindow"; }

        public bool BlockMainMenu
        {
            get { return _blockMainMenu; }
            set { _blockMainMenu = value; Update("BlockMainMenu"); }
        }

        public bool SwitchingPagesIsEnabled
        {
            get { return _switchingPagesIsEnabled; }
            set { _switchingPagesIsEnabled = value; Update("SwitchingPagesIsEnabled"); }
        }

        public bool HelpMenuEnabled
        {
            get { return _helpMenuEnabled; }
            set { _helpMenuEnabled = value; Update("HelpMenuEnabled"); }
        }

        /// <summary>Shows the page registered under viewKey with the given transition.</summary>
        public void SetContentView(string viewKey, PanelAnimationInfo.Animation animation = PanelAnimationInfo.Animation.None,
            PanelAnimationInfo.Direction direction = PanelAnimationInfo.Direction.Right, double duration = 0.5, double easingAmplitude = 0,
            double relativeSizeOfSplittingPanels = 0.5)
        {
            // The transition is stored as strings; GetAnimationProperties parses them back into
            // the enums.
            PanelAnimationInfo = new PanelAnimationInfo
            {
                AnimationType = animation.ToString(),
                TransitionDirection = direction.ToString(),
                Duration = duration,
                EasingAmplitude = easingAmplitude,
                RelativeSizeOfSplittingPanels = relativeSizeOfSplittingPanels
            };
            // The settings are published before the page changes, so the new page's transition
            // reads this call's values.
            Update("PanelAnimationInfo");
            SetActivePage(viewKey);
        }

        /// <summary>Opens the page a "-Page" argument of this program names; false when it names none.</summary>
        public bool SwitchToPageFromCmdLine()
        {
            // The executable path is skipped, and the first argument that maps to a page other
            // than None wins; later ones are ignored.
            var page = Environment.GetCommandLineArgs().Skip(1).Select(GlobalFunctions.ParamToAppStartPage).FirstOrDefault(p => p != AppStartPage.None);
            if (page == AppStartPage.None)
                return false;
            // Dispatcher.Invoke runs the switch synchronously on the UI thread, so this may be
            // called from a background thread. The page's enum name doubles as the view key.
            Container.Resolve<Dispatcher>().Invoke(new Action(() => SetContentView(page.ToString(), PanelAnimationInfo.Animation.Slide)));
            return true;
        }

        protected override void InitializeView()
        {
            // The loading page is shown only when no page was set yet, so one chosen earlier is
            // kept.
            if (ActivePage == null)
                SetActivePage("Loading");
        }

        protected override void GetAnimationProperties(object newView, out PanelAnimationInfo.Direction direction, out PanelAnimationInfo.Animation animation)
        {
            // With no settings stored yet this falls back to Right and None, the same defaults as
            // SetContentView. The stored strings come from ToString of these same enums, so they
            // parse back.
            direction = (PanelAnimationInfo.Direction)Enum.Parse(typeof(PanelAnimationInfo.Direction), PanelAnimationInfo?.TransitionDirection ?? "Right");
            animation = (PanelAnimationInfo.Animation)Enum.Parse(typeof(PanelAnimationInfo.Animation), PanelAnimationInfo?.AnimationType ?? "None");
        }
    }

    /// <summary>A shredder page: it moves between the shredder's pages and back to the dashboard.</summary>
    public class FileShredderBaseViewModel : ViewModel2
    {
        protected void ShowPage(string viewName)
        {
            // The main shredder view model is looked up by name on every call, not cached.
            var mainViewModel = (FileShredderMainViewModel)Container.Resolve<object>("FileShredderMainViewModel");
            mainViewModel?.SetActivePage(viewName);
        }

        protected void Exit()
        {
            // The shredder's own page is cleared before the main window slides back to the
            // dashboard from the left.
            var mainViewModel = (FileShredderMainViewModel)Container.Resolve<object>("FileShredderMainViewModel");
            if (mainViewModel != null)
                mainViewModel.ActivePage = null;
            ((MainWindowViewModel)Container.Resolve<object>("MainWindowViewModel")).SetContentView("DashBoard", PanelAnimationInfo.Animation.Slide, PanelAnimationInfo.Direction.Left);
        }
    }

    /// <summary>The shredder's progress page, fed by the shredder service's events.</summary>
    public class FileShredderProgressViewModel : FileShredderBaseViewModel
    {
        private double _progress;
        /// <summary>
        /// Starts true, so the page shows a running state before the first event arrives.
        /// </summary>
        private bool _inProgress = true;
        private string _progressText, _progressText2, _shredderDescriptionText;

        [Dependency]
        public IFileShredderServiceClient FileShredderService { get; set; }

        /// <summary>
        /// Action, ActionCompleted and ActionFailed are the texts set by the owner; this page shows
        /// Action at start and one of the other two at the end.
        /// </summary>
        public string Action { get; set; }
        public string ActionCompleted { get; set; }
        public string ActionFailed { get; set; }
        public List<string> RemainingPaths { get; private set; } = new List<string>();

        public double Progress { get { return _progress; } set { _progress = value; Update("Progress"); } }
        public bool InProgress { get { return _inProgress; } set { _inProgress = value; Update("InProgress"); } }
        public string ProgressText { get { return _progressText; } set { _progressText = value; Update("ProgressText"); } }
        public string ProgressText2 { get { return _progressText2; } set { _progressText2 = value; Update("ProgressText2"); } }
        public string ShredderDescriptionText { get { return _shredderDescriptionText; } set { _shredderDescriptionText = value; Update("ShredderDescriptionText"); } }

        public ICommand DoneCommand => GetCommand("DoneCommand", () => ShowPage("FileShredderChoose"));
        /// <summary>
        /// Only asks the service to stop; the page keeps waiting for the Finished event.
        /// </summary>
        public ICommand CancelCommand => GetCommand("CancelCommand", () => FileShredderService.Cancel());

        public void FileShredderService_Started(object sender)
        {
            // Starts at a value just above zero, not at zero.
            Progress = 0.00001;
            InProgress = true;
            ProgressText = Action;
            ProgressText2 = string.Empty;
        }

        /// <summary>Progress is the share of all passes over all files written so far.</summary>
        public void FileShredderService_Progress(object sender, DeletionProgressEventArgs e)
        {
            // Every file is treated as being on the same pass: with 1000 bytes in total, 3 passes,
            // pass 2, a 200-byte file and 50 bytes left, the result is (1000*1 + 200 -
            // 50)*100/3000 = 38.3. Max keeps the divisor from being zero, and when the total is
            // zero Progress keeps its value.
            var total = (double)e.TotalFileSizes * Math.Max(1, e.TotalPasses);
            if (total > 0)
                Progress = Math.Min(100, ((double)e.TotalFileSizes * Math.Max(0, e.Passes - 1) + e.CurrentFileSize - e.RemainingData) * 100 / total);
            ShredderDescriptionText = e.CurrentFileName;
        }

        public void FileShredderService_Finished(object sender, DeletionFinishedEventArgs args)
        {
            // All three handlers are detached at the end, so a later run reaches this page only if
            // it subscribes again.
            FileShredderService.OnStarted -= FileShredderService_Started;
            FileShredderService.OnProgress -= FileShredderService_Progress;
            FileShredderService.OnFinished -= FileShredderService_Finished;
            // Skipped paths and failed paths are merged, with null lists treated as empty: 1
            // remaining and 2 errors give 3 paths and the failure text.
            RemainingPaths = (args.RemainingPaths ?? new List<string>()).Concat((args.ErrorPaths ?? new List<FailedEntry>()).Select(f => f.path)).ToList();
            Progress = 100;
            ProgressText = RemainingPaths.Count == 0 ? ActionCompleted : ActionFailed;
            ProgressText2 = string.Empty;
            InProgress = false;
        }
    }

    /// <summary>One confirmation checkbox of the shredder's accept page.</summary>
    public class CheckboxInfo : INotifyPropertyChanged
    {
        /// <summary>
        /// Public field, not a property, so it raises no change notification.
        /// </summary>
        public string Id;
        public string Title { get; set; }
        public string Description { get; set; }
        public bool Value { get; set; }

        /// <summary>
        /// The auto-properties raise nothing by themselves; callers must call Update after changing
        /// a value that is shown.
        /// </summary>
        public void Update(string propertyName) => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));

        public event PropertyChangedEventHandler PropertyChanged;
    }

    /// <summary>The language row of the general settings: it stores the culture code of the chosen language, which
    /// takes effect after the restart page.</summary>
    public class SettingsGeneralLanguageboxInfo : SettingsParameterComboboxInfo
    {
        public SettingsGeneralLanguageboxInfo(IUnityContainer container) : base(container)
        {
            Items = Language.Languages;
            // Index 0, the first entry of Language.Languages, is the default.
            Default = 0;
        }

        protected override string ValueToString(object value)
        {
            var items = (IList<Language>)Items;
            var index = (int)value;
            // Any index outside the list falls back to the first language's code: -1 or Count both
            // store items[0].CultureCode.
            return index >= 0 && index < items.Count ? items[index].CultureCode : items[0].CultureCode;
        }

        /// <summary>
        /// Maps a stored culture code back to the index the combobox uses.
        /// </summary>
        protected override object StringToValue(string value) => Language.GetLanguage(value).Index;

        protected override void OnActiveItemChanged()
        {
            var restartAppViewModel = (RestartAppViewModel)Container.Resolve<object>("RestartAppViewModel");
            // The return target is set before navigating, so the restart page leads back to
            // Settings.
            restartAppViewModel.ViewToReturn = "Settings";
            ((MainWindowViewModel)Container.Resolve<object>("MainWindowViewModel")).SetContentView("RestartApp", PanelAnimationInfo.Animation.Slide, PanelAnimationInfo.Direction.Left, 0.25, 1d, 0.5);
        }
    }
}
