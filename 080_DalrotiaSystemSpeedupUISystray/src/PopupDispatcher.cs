/*
 * Coordinates popup requests from several dialog managers so that one popup is open at a time.
 * Managers raise Popup, and the dispatcher then shows the dialog on the thread that created it,
 * replaces the open one, or queues the request. A queue task checks every five seconds and shows
 * the next queued type once no dialog is open. A manager's release notice clears the open dialog
 * and wakes CloseDialog, which waits for it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Dalrotia.SystemSpeedup.Core.Services.Interface;
using Dalrotia.SystemSpeedup.Core.Common.Library;
using Dalrotia.SystemSpeedup.UI.Common;
using Dalrotia.SystemSpeedup.UI.Views;
using Microsoft.Practices.Unity;

namespace Dalrotia.SystemSpeedup.UI.Systray
{
    /// <summary>
    /// One type carries both show requests and release notices; with Release set, the other
    /// properties are ignored.
    /// </summary>
    public class ShowPopupEventArgs : EventArgs
    {
        public PopupDialogType PopupType { get; set; }
        public bool AutoClose { get; set; }
        public bool ForceShow { get; set; }
        public bool Release { get; set; }
    }

    public class PopupDispatcher
    {
        /// <summary>
        /// Captured from the constructing thread; all dialog creation and showing runs on it
        /// through Invoke.
        /// </summary>
        private readonly System.Windows.Threading.Dispatcher _mainDispatcher;
        private PopupDialog _popupDialog;
        private PopupDialogType _popupDialogType;
        private readonly List<DialogManager> _dialogManagers;
        /// <summary>
        /// Keyed by type, so a repeated request replaces the earlier entry.
        /// </summary>
        private readonly Dictionary<PopupDialogType, PopupDialog> _dialogsQueue = new Dictionary<PopupDialogType, PopupDialog>();
        private readonly IUnityContainer _container;
        private CancellationTokenSource _dialogsQueueCancellationTokenSource;
        /// <summary>
        /// Set by a release notice; CloseDialog waits on it.
        /// </summary>
        private readonly AutoResetEvent _releaseEvent = new AutoResetEvent(false);
        private const int DialogsQueueInterval = 5000;

        public PopupDispatcher(IUnityContainer container)
        {
            _container = container;
            _mainDispatcher = System.Windows.Threading.Dispatcher.CurrentDispatcher;
            _dialogManagers = new List<DialogManager> {
                new BootTimeDialogManager(container),
                new StartupGuardDialogManager(container),
                new IssuesDialogManager(container),
                new RestartsDialogManager(container),
                new LicenseExpiredDialogManager(container)
            };
        }

        private void OnDialogManager(object sender, ShowPopupEventArgs showPopupEventArgs)
        {
            // Clearing the open dialog lets the queue task show the next entry.
            if (showPopupEventArgs.Release)
            {
                _popupDialog = null;
                _releaseEvent.Set();
                return;
            }

            ShowDialog(showPopupEventArgs.PopupType, showPopupEventArgs.AutoClose, showPopupEventArgs.ForceShow);
        }

        public void Start()
        {
            try
            {
                // Subscribing before Initialize matters because a manager may request its popup
                // during Initialize, as the boot time manager does when its marker already exists.
                foreach (var item in _dialogManagers)
                {
                    item.Popup += OnDialogManager;
                    item.Initialize();
                }
            }
            catch (Exception exp)
            {
                Log.Error(LogModule.SystrayMain, "Error on Start PopupDispatcher, " + exp.Message);
            }
        }

        public void Stop()
        {
            try
            {
                CloseDialog();
                if (_dialogsQueueCancellationTokenSource != null)
                {
                    _dialogsQueueCancellationTokenSource.Cancel();
                }

                foreach (var item in _dialogManagers)
                {
                    item.Popup -= OnDialogManager;
                    item.Uninitialize();
                }
            }
            catch (Exception exp)
            {
                Log.Error(LogModule.SystrayMain, "Error on Stop PopupDispatcher, " + exp.Message);
            }
        }

        public void ShowDialog(PopupDialogType popupType, bool autoClose = false, bool forceShow = false)
        {
            // Silent mode suppresses every type except the tutorial tip.
            if (Utils.IsSilentMode(_container) && popupType != PopupDialogType.OneMinTutorialTip)
            {
                return;
            }

            // Invoke is synchronous, so the caller waits until the UI thread has handled the
            // request.
            _mainDispatcher.Invoke(new Action(
            () =>
            {
                try
                {
                    // A type with no registered manager is ignored.
                    var manager = _dialogManagers.FirstOrDefault(item => item.Type == popupType);
                    if (manager == null)
                    {
                        return;
                    }

                    if (_popupDialog != null)
                    {
                        // An open dialog is replaced when the request is forced or of the same
                        // type, except for the tutorial tip, which is dropped instead.
                        if (forceShow || _popupDialogType == popupType)
                        {
                            if (popupType == PopupDialogType.OneMinTutorialTip)
                            {
                                return;
                            }
                            else
                            {
                                CloseDialog();
                            }
                        }
                        else
                        {
                            // Any other type waits in the queue; a repeated request replaces its
                            // entry, and its dialog is built now on the UI thread.
                            if (_dialogsQueue.ContainsKey(popupType))
                            {
                                _dialogsQueue.Remove(popupType);
                            }
                            _dialogsQueue.Add(popupType, manager.CreateDialog());
                            StartQueuePlanning();
                            return;
                        }
                    }
               
                    _popupDialog = manager.CreateDialog();
                    _popupDialogType = popupType;

                    // CreateDialog returns null on failure, which leaves no open dialog.
                    if (_popupDialog != null)
                    {
                        // The tutorial tip keeps its own AutoClose value.
                        if (popupType != PopupDialogType.OneMinTutorialTip)
                        {
                            _popupDialog.AutoClose = autoClose;
                        }
                        _popupDialog.AnimatedShow();
                    }
                }
                catch (Exception exp)
                {
                    Log.Error(LogModule.SystrayMain, "Error on ShowDialog, " + exp.Message);
                }
            }));
        }

        private void StartQueuePlanning()
        {
            // A live source means the queue task is already running, so only one runs at a time.
            if (_dialogsQueueCancellationTokenSource != null)
            {
                return;
            }

            _dialogsQueueCancellationTokenSource = new CancellationTokenSource();
            TaskFactory.Start("DialogQueue", () =>
            {
                // Every five seconds while entries remain, cancellation clears the queue and
                // stops; otherwise, when no dialog is open, one entry is removed and shown with
                // auto close. Example: a request made while the boot popup is open waits for its
                // release, then shows on the next tick.
                while (_dialogsQueue.Count > 0)
                {
                    bool exit = _dialogsQueueCancellationTokenSource.Token.WaitHandle.WaitOne(DialogsQueueInterval);

                    if (exit)
                    {
                        _dialogsQueue.Clear();
                        break;
                    }

                    if (_popupDialog == null)
                    {
                        var item = _dialogsQueue.FirstOrDefault();
                        _dialogsQueue.Remove(item.Key);
                        ShowDialog(item.Key, true);
                    }
                }

                // Cleared on exit so a later queued request starts a fresh task.
                _dialogsQueueCancellationTokenSource = null;
            }, _dialogsQueueCancellationTokenSource.Token, null);
        }

        public void CloseDialog()
        {
            if (_popupDialog != null)
            {
                _popupDialog.Close();
                // Waits up to five seconds for the release notice from the dialog's Closed
                // handler, then clears the field either way.
                _releaseEvent.WaitOne(DialogsQueueInterval);
                _popupDialog = null;
            }
        }
    }

    public abstract class DialogManager
    {
        /// <summary>
        /// Derived constructors set these three fields, which name the setting that IsEnabled
        /// reads.
        /// </summary>
        protected IUnityContainer _container;
        protected string SettingSectionName;
        protected string SettingName;
        protected string SettingDefault;

        public abstract void Initialize();
        public abstract void Uninitialize();
        public abstract PopupDialog CreateDialog();

        public PopupDialogType Type { get; set; }
        public event EventHandler<ShowPopupEventArgs> Popup;

        protected DialogManager(IUnityContainer container)
        {
            _container = container;
        }

        /// <summary>
        /// Enabled only when the setting parses to 1; "0", any other number, or an unparsable value
        /// (which is logged) all disable.
        /// </summary>
        protected bool IsEnabled()
        {
            try
            {
                string value = Utils.ReadSetting(_container, SettingSectionName, SettingName, SettingDefault);
                return Convert.ToUInt32(value) == 1;
            }
            catch (Exception exp)
            {
                Log.Error(LogModule.SystrayMain, string.Format("Can't read setting {0}, error = {1}", SettingName, exp.Message));
                return false;
            }
        }

        /// <summary>
        /// Raises Popup with this manager's Type; PopupDispatcher decides whether to show, replace
        /// or queue.
        /// </summary>
        protected void ShowDialog(bool autoClose = false, bool forceShow = false)
        {
            var handler = Popup;
            if (handler != null)
            {
                handler(this, new ShowPopupEventArgs { PopupType = Type, AutoClose = autoClose, ForceShow = forceShow});
            }
        }

        /// <summary>
        /// Must be raised after the dialog closes; until then the dispatcher treats the dialog as
        /// still open, and queued popups wait.
        /// </summary>
        protected void ReleaseDialog()
        {
            var handler = Popup;
            if (handler != null)
            {
                handler(this, new ShowPopupEventArgs { Release = true });
            }
        }
    }
}
