/*
 * Owns six popup managers and shows at most one popup at a time, on the dispatcher of the thread
 * that built it. Start subscribes to each manager's Popup event and initializes it; managers then
 * request a dialog or report its release through that event. ShowDialog closes any current dialog,
 * has the matching manager create a new one and shows it, or exits the process when none is
 * created. Stop closes the dialog, then unsubscribes and uninitializes every manager.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows.Threading;
using Dalrotia.Optimizer.UI.Common;
using Dalrotia.Optimizer.UI.Views;
using Dalrotia.Optimizer.Common.Tools;
using Microsoft.Practices.Unity;

namespace Dalrotia.Optimizer.UI.Popup
{
    public class PopupDispatcher
    {
        public event EventHandler<EventArgs> OnShowPopup;
        public event EventHandler<EventArgs> OnClosePopup;
        private readonly Dispatcher _mainDispatcher;
        private PopupDialog _popupDialog;
        private readonly List<DialogManager> _dialogManagers;
        /// <summary>
        /// This is signalled when a manager reports release, and CloseDialog waits on it. Because
        /// it auto-resets, a Set with no waiter stays signalled and lets the next wait return at
        /// once.
        /// </summary>
        private readonly AutoResetEvent _releaseEvent = new AutoResetEvent(false);

        public PopupDispatcher(IUnityContainer container)
        {
            // Captures the constructing thread's dispatcher, so this object must be built on the
            // UI thread that shows dialogs.
            _mainDispatcher = Dispatcher.CurrentDispatcher;
            // Order matters because ShowDialog takes the first manager whose PopupType matches.
            _dialogManagers = new List<DialogManager>
                              {
                                  new BootTimeDialogManager(container),
                                  new StartupGuardDialogManager(container),
                                  new IssuesDialogManager(container),
                                  new RestartsDialogManager(container),
                                  new LicenseExpiredDialogManager(container),
                                  new IncompatibleDialogManager(container),
                              };
        }

        private void OnDialogManager(object sender, ShowPopupEventArgs showPopupEventArgs)
        {
            // A release clears the current dialog, wakes CloseDialog, then raises OnClosePopup on
            // the main dispatcher. Any other request goes to ShowDialog with its type and
            // auto-close flag.
            if (showPopupEventArgs.Release)
            {
                _popupDialog = null;
                _releaseEvent.Set();
                _mainDispatcher.Invoke(new Action(() => { if (OnClosePopup != null) OnClosePopup(this, new EventArgs()); }));
            }
            else
            {
                ShowDialog(showPopupEventArgs.PopupType, showPopupEventArgs.AutoClose);
            }
        }

        public void Start()
        {
            try
            {
                // The try covers the whole loop, so an exception from one manager is logged and
                // the managers after it are not started.
                foreach (var dialogManager in _dialogManagers)
                {
                    dialogManager.Popup += OnDialogManager;
                    dialogManager.Initialize();
                }
            }
            catch (Exception ex)
            {
                Log.Error(LogModule.PopupDispatcher, "Error on Start PopupDispatcher, " + ex.Message);
            }
        }

        public void Stop()
        {
            try
            {
                // The dialog is closed while the managers are still subscribed, so its release can
                // still reach OnDialogManager.
                CloseDialog();

                foreach (var dialogManager in _dialogManagers)
                {
                    dialogManager.Popup -= OnDialogManager;
                    dialogManager.Uninitialize();
                }
            }
            catch (Exception ex)
            {
                Log.Error(LogModule.PopupDispatcher, "Error on Stop PopupDispatcher, " + ex.Message);
            }
        }

        public void ShowDialog(PopupDialogType popupType, bool autoClose = false)
        {
            // Invoke runs the body on the main dispatcher and waits for it to finish, so callers
            // on other threads block until it completes.
            _mainDispatcher.Invoke(new Action(() =>
            {
                try
                {
                    if (OnShowPopup != null)
                        OnShowPopup(this, new EventArgs());

                    // An unknown type returns here, after OnShowPopup has already been raised.
                    var dialogManger = _dialogManagers.FirstOrDefault(item => item.PopupType == popupType);
                    if (dialogManger == null)
                        return;

                    // Only one dialog exists at a time, so any old one is closed first.
                    if (_popupDialog != null)
                        CloseDialog();

                    _popupDialog = dialogManger.CreateDialog();
                    if (_popupDialog != null)
                    {
                        // ResultStartupGuard and WebFilter dialogs keep their own AutoClose value.
                        if (popupType != PopupDialogType.ResultStartupGuard && popupType != PopupDialogType.WebFilter)
                            _popupDialog.AutoClose = autoClose;

                        _popupDialog.AnimatedShow();
                    }
                    else
                    {
                        // A null dialog, from a CreateDialog that failed or declined, ends the
                        // process with exit code 0.
                        Environment.Exit(0);
                    }
                }
                catch (Exception e)
                {
                    Log.Error(LogModule.PopupDispatcher, "Error on ShowDialog, " + e.Message);
                }
            }));
        }

        public void CloseDialog()
        {
            if (_popupDialog != null)
            {
                _popupDialog.Close();
                // Waits up to 5000 ms for the release signal, and the reference is cleared even if
                // the wait times out.
                _releaseEvent.WaitOne(5000);
                _popupDialog = null;
            }
        }
    }
}
