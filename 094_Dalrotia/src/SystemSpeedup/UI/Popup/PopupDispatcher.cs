/*
 * Routes popup requests from a fixed list of dialog managers to a single visible popup. Each
 * manager raises its Popup event, and OnDialogManager either forwards a show request to ShowDialog
 * or handles a release by clearing the current popup, signalling any waiting CloseDialog and
 * raising OnClosePopup. Dialog work runs on the dispatcher captured at construction. A new request
 * closes the current popup first, and a manager that yields no dialog ends the process.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows.Threading;
using Dalrotia.Optimizer.Common.Tools;
using Dalrotia.SystemSpeedup.UI.Common;
using Dalrotia.SystemSpeedup.UI.Views;
using Microsoft.Practices.Unity;

namespace Dalrotia.SystemSpeedup.UI.Popup
{
    /// <summary>
    /// Carries both show requests and release notices; when Release is true the other properties
    /// are ignored.
    /// </summary>
    public class ShowPopupEventArgs : EventArgs
    {
        public PopupDialogType PopupType { get; set; }
        public bool AutoClose { get; set; }
        public bool Release { get; set; }
    }

    public class PopupDispatcher
    {
        public event EventHandler<EventArgs> OnShowPopup;
        public event EventHandler<EventArgs> OnClosePopup;

        /// <summary>
        /// Set by the release path and awaited by CloseDialog, so a close can wait for the
        /// manager's Closed handler to finish.
        /// </summary>
        private readonly AutoResetEvent _releaseEvent = new AutoResetEvent(false);
        private readonly Dispatcher _mainDispatcher;
        private PopupDialog _popupDialog;

        private readonly List<DialogManager> _dialogManagers;

        public PopupDispatcher(IUnityContainer container)
        {
            // Captures the constructing thread's dispatcher; later dialog work is marshalled
            // there, so construction needs to happen on the UI thread.
            _mainDispatcher = Dispatcher.CurrentDispatcher;
            // ShowDialog takes the first manager with a matching PopupType, so list order decides
            // between duplicates.
            _dialogManagers = new List<DialogManager>
            {
                new BootTimeDialogManager(container),
                new StartupGuardDialogManager(container),
                new IssuesDialogManager(container),
                new RestartsDialogManager(container),
                new LicenseExpiredDialogManager(container),
                new IncompatibleDialogManager(container)
            };
        }

        private void OnDialogManager(object sender, ShowPopupEventArgs showPopupEventArgs)
        {
            if (showPopupEventArgs.Release)
            {
                _popupDialog = null;
                _releaseEvent.Set();
                // OnClosePopup subscribers run on the main dispatcher whatever thread raised the
                // release.
                _mainDispatcher.Invoke(() => 
                {
                    var handler = OnClosePopup;
                    handler?.Invoke(this, new EventArgs());
                });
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
                foreach (DialogManager dialogManager in _dialogManagers)
                {
                    // Subscribing before Initialize matters because some managers raise Popup
                    // inside Initialize. One try spans the loop, so a throwing manager stops the
                    // rest from starting.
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
                // The popup is closed while handlers are still attached, so its release notice
                // still reaches OnDialogManager.
                CloseDialog();
                foreach (DialogManager dialogManager in _dialogManagers)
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
            Log.Verbose(LogModule.PopupDispatcher, "PopupDispatcher: ShowDialog");
            _mainDispatcher.Invoke(() =>
            {
                try
                {
                    // OnShowPopup fires before the manager lookup, even for a type no manager
                    // handles.
                    var handler = OnShowPopup;
                    if (handler != null)
                    {
                        Log.Verbose(LogModule.PopupDispatcher, "PopupDispatcher: OnShowPopup");
                        handler(this, new EventArgs());
                    }
                    Log.Verbose(LogModule.PopupDispatcher, "PopupDispatcher: Getting manager");
                    var manager = _dialogManagers.FirstOrDefault(item => item.PopupType == popupType);
                    if (manager == null)
                    {
                        return;
                    }
                    if (_popupDialog != null)
                    {
                        Log.Verbose(LogModule.PopupDispatcher, "PopupDispatcher: Closing existing popup");
                        CloseDialog();
                    }
                    Log.Verbose(LogModule.PopupDispatcher, "PopupDispatcher: Create and show popup");
                    _popupDialog = manager.CreateDialog();
                    if (_popupDialog != null)
                    {
                        // These two types keep the dialog's own AutoClose value.
                        if (popupType != PopupDialogType.BootOptimizerResult && popupType != PopupDialogType.Incompatible)
                        {
                            _popupDialog.AutoClose = autoClose;
                        }
                        _popupDialog.AnimatedShow();
                    }
                    else
                    {
                        Log.Verbose(LogModule.PopupDispatcher, "PopupDispatcher: No popup - exiting");
                        // A null dialog, whether from missing data, a manager that never shows, or
                        // a creation error, ends the whole process with exit code 0.
                        Environment.Exit(0);
                    }
                }
                catch (Exception ex)
                {
                    Log.Error(LogModule.PopupDispatcher, "Error on ShowDialog, " + ex.Message);
                }
            });
        }

        public void CloseDialog()
        {
            if (_popupDialog != null)
            {
                _popupDialog.Close();
                // Waits at most 5000 ms for the release signal, then clears the reference whether
                // or not it arrived.
                _releaseEvent.WaitOne(5000);
                _popupDialog = null;
            }
        }
    }
}
