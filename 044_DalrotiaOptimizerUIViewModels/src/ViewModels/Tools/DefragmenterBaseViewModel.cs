/*
 * Shared base for the defragmenter pages: it exposes injected service clients, a drive list with a
 * select-all switch, and helpers that turn utils-service drive data into drive items. A background
 * task polls GetStatus every 500 ms while the service reports Running, and passes each status to
 * the caller's update callback. Unless the poll was stopped through StopGetStatusPollTask, it then
 * calls the finished callback once. CancelDefragmenter sets a flag that this callback receives, so
 * a run ended by a user cancel reports canceled as true. Navigation helpers resolve the main
 * defragmenter and main window view models from the container by name.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Dalrotia.Optimizer.Common.Tools;
using Dalrotia.Optimizer.Core.Common.Library;
using Dalrotia.Optimizer.Core.Services.Interface;
using Dalrotia.Optimizer.Infrastructure.Presentation;
using Dalrotia.Optimizer.UI.Common;
using Dalrotia.Optimizer.UI.Resources.Text;
using Microsoft.Practices.Unity;
using TaskFactory = Dalrotia.Optimizer.Core.Common.Library.TaskFactory;

namespace Dalrotia.Optimizer.UI.ViewModels.ViewModels.Tools
{
    public class DefragmenterBaseViewModel : ViewModel2
    {
        /// <summary>
        /// Called when polling ends on its own; canceled is true only if CancelDefragmenter ran
        /// during this poll.
        /// </summary>
        protected delegate void PollFinishedAction(bool canceled);

        /// <summary>
        /// Called with each Running status, then once more with the status that ended the loop,
        /// which may be null or not Running.
        /// </summary>
        protected delegate void PollUpdateAction(DefragmenterGetStatusResponse status);

        #region Services

        /// <summary>
        /// Unity fills these [Dependency] properties through property injection when it builds the
        /// view model.
        /// </summary>
        [Dependency]
        public IDefragmenterServiceClient DefragmenterService { get; set; }

        [Dependency]
        public IMixpanelServiceClient MixpanelService { get; set; }

        [Dependency]
        public IUtilsServiceClient UtilsService { get; set; }

        [Dependency]
        public ISettingsServiceClient SettingsService { get; set; }

        [Dependency]
        public IMessageBox MessageBox { get; set; }

        #endregion Services

        #region Properties

        /// <summary>
        /// Resolves Localization from the container on every read, typed as object for binding.
        /// </summary>
        public object Texts
        {
            get { return Container.Resolve<Localization>(); }
        }

        public ObservableCollection<DefragmenterDriveItem> Drives { get; set; }

        /// <summary>
        /// True only when the list exists and every drive is checked; an empty list gives true,
        /// because All over no items is true.
        /// </summary>
        public bool AllSelected
        {
            get
            {
                if (Drives != null)
                {
                    return Drives.All(drive => drive.Checked);
                }

                return false;
            }

            // Checks or unchecks every drive and calls Update("Checked") on each item; with no
            // list it only logs a warning.
            set
            {
                if (Drives == null)
                {
                    Log.Warning(LogModule.DalrotiaProtect, "<Defragmenter> AllSelected no drives");
                    return;
                }

                foreach (var drive in Drives)
                {
                    drive.Checked = value;
                    drive.Update("Checked");
                }
            }
        }

        #endregion Properties

        #region GetStatus poll task

        /// <summary>
        /// Starts only when no task and no token exist, so a second call during a running poll does
        /// nothing.
        /// </summary>
        protected void StartGetStatusPollTask(PollUpdateAction updateAction, PollFinishedAction finishedAction)
        {
            if (_getStatusPollTask == null && _getStatusPollToken == null)
            {
                Log.Verbose(LogModule.DalrotiaProtect, "<Defragmenter> Starting GetStatus() poll task");
                // Each run gets a fresh token and a cleared cancel flag.
                _getStatusPollToken = new CancellationTokenSource();
                _getStatusPollCanceled = false;
                _getStatusPollTask = TaskFactory.Start("DefragmenterGetStatusPollTask", () =>
                {
                    // The first status is read before the loop; if it is already null or not
                    // Running, the loop is skipped and both callbacks run at once.
                    var status = DefragmenterService.GetStatus();
                    while (_getStatusPollToken != null && !_getStatusPollToken.IsCancellationRequested &&
                            status != null && status.Response == EResponse.Running)
                    {
                        updateAction(status);
                        // Waits up to 500 ms, but wakes at once when the token is canceled, so a
                        // stop is noticed without the full delay.
                        _getStatusPollToken.Token.WaitHandle.WaitOne(500);
                        status = DefragmenterService.GetStatus();
                        // A null status from this call is logged as such, and the loop condition
                        // then ends the loop.
                        Log.Verbose(LogModule.DalrotiaProtect, "<Defragmenter> GetStatus() poll response: " + (status != null ? status.Response.ToString() : "null"));
                    }

                    updateAction(status);
                    var canceled = _getStatusPollToken.IsCancellationRequested;
                    // Clearing both fields lets a later StartGetStatusPollTask begin a new run.
                    _getStatusPollToken = null;
                    _getStatusPollTask = null;

                    // A stop through the token skips the finished callback; CancelDefragmenter
                    // only sets the flag, so the callback still runs and receives true.
                    if (!canceled)
                    {
                        Log.Verbose(LogModule.DalrotiaProtect, "<Defragmenter> Polling finished, cancel: " + _getStatusPollCanceled);
                        finishedAction(_getStatusPollCanceled);
                    }
                }, _getStatusPollToken.Token);
            }
        }

        /// <summary>
        /// Requests cancellation, waits up to one second for the task, then clears both fields
        /// whether or not the task has ended.
        /// </summary>
        protected void StopGetStatusPollTask()
        {
            if (_getStatusPollTask != null && _getStatusPollToken != null)
            {
                Log.Verbose(LogModule.DalrotiaProtect, "<Defragmenter> Stopping GetStatus() poll task");
                _getStatusPollToken.Cancel(false);
                _getStatusPollTask.Wait(1000);
                _getStatusPollToken = null;
                _getStatusPollTask = null;
            }
        }

        private Task _getStatusPollTask;
        private CancellationTokenSource _getStatusPollToken;
        /// <summary>
        /// Set by CancelDefragmenter, reset at each poll start, and passed to the finished
        /// callback.
        /// </summary>
        private bool _getStatusPollCanceled;

        #endregion GetStatus poll task

        /// <summary>
        /// Example: label "Data" and name "d:\" give "Data (D:)"; a missing label uses the
        /// localized Volume text and a missing name gives "?".
        /// </summary>
        protected string GetDriveName(UtilsGetDrivesResponseItem item)
        {
            var label = String.IsNullOrEmpty(item.Label) ? Localization.Volume : item.Label;
            var name = String.IsNullOrEmpty(item.Name) ? "?" : item.Name.ToUpperInvariant().TrimEnd(Path.DirectorySeparatorChar);
            return string.Format("{0} ({1})", label, name);
        }

        protected DefragmenterDriveItemType GetDriveType(UtilsGetDrivesResponseItem item)
        {
            // SSD is detected only when Flags equals IsSsd exactly, so a value that combines it
            // with other flags counts as HDD.
            var isSsd = (item.Flags == UtilsGetDrivesFlags.IsSsd);
            if (item.Type == UtilsGetDrivesType.Removable)
            {
                return !isSsd ? DefragmenterDriveItemType.RemovableHdd : DefragmenterDriveItemType.RemovableSsd;
            }

            return !isSsd ? DefragmenterDriveItemType.LocalHdd : DefragmenterDriveItemType.LocalSsd;
        }

        protected DefragmenterDriveItem NewDriveItem(UtilsGetDrivesResponseItem item)
        {
            var isSsd = (item.Flags == UtilsGetDrivesFlags.IsSsd);
            // Letter is the first character of Name, or '?' when Name is blank; the icon glyph
            // differs between SSD and HDD.
            var drive = new DefragmenterDriveItem
            {
                Letter = !String.IsNullOrWhiteSpace(item.Name) ? item.Name[0] : '?',
                Name = GetDriveName(item),
                Icon = !isSsd ? "\uE058" : "\uE057",
                Type = GetDriveType(item)
            };

            return drive;
        }

        /// <summary>
        /// Returns null when the call does not succeed or has no drive list, so callers must be
        /// ready for null.
        /// </summary>
        protected List<UtilsGetDrivesResponseItem> GetSystemDrivesList(IUtilsServiceClient utilsService)
        {
            var response = utilsService.GetLocalDrives();
            if (response.Response == EResponse.Success && response.Drives != null)
            {
                return response.Drives;
            }

            return null;
        }

        /// <summary>
        /// Keeps named system drives whose first letter matches a status drive, ignoring case, in
        /// the requested mode. Example: "C:\" is kept when status lists 'c' with AnalysingMode set
        /// and analysing is true.
        /// </summary>
        protected List<UtilsGetDrivesResponseItem> GetProcessedDrives(DefragmenterGetStatusResponse status, bool analysing)
        {
            var systemDrives = GetSystemDrivesList(UtilsService);
            return systemDrives
                .Where(sd => !String.IsNullOrWhiteSpace(sd.Name))
                .Where(sd => status.Drives.Any(dd => Char.ToLower(dd.Drive) == Char.ToLower(sd.Name.First()) && (analysing ? dd.AnalysingMode : dd.OptimizingMode)))
                .ToList();
        }

        /// <summary>
        /// Compares letters as upper-case strings and returns null when no status entry matches.
        /// </summary>
        protected DefragmenterDriveStatus GetDriveStatus(DefragmenterGetStatusResponse status, char letter)
        {
            return status.Drives
                .FirstOrDefault(d => d.Drive.ToString().ToUpper().Equals(letter.ToString().ToUpper()));
        }

        protected bool IsAnalyzeRunning()
        {
            return IsAnalyzeRunning(DefragmenterService);
        }

        /// <summary>
        /// True only for a Running response requested by User with at least one drive analysing;
        /// the stage of each running drive is logged even when the result is false.
        /// </summary>
        public static bool IsAnalyzeRunning(IDefragmenterServiceClient defragmenterService)
        {
            var status = defragmenterService.GetStatus();
            var running = status != null && status.Response == EResponse.Running && status.Requester == DefragRequester.User
                && status.Drives.Any(drive => drive.AnalysingMode);
            Log.Verbose(LogModule.DalrotiaProtect, string.Format("IsAnalyzeRunning: {0}", running));
            if (status != null && status.Response == EResponse.Running)
            {
                foreach (var drive in status.Drives)
                {
                    Log.Verbose(LogModule.DalrotiaProtect, string.Format("Running: requester = {0}, drive = {1}, state = {2}", status.Requester, drive.Drive, drive.CurrentStage));
                }
            }

            return running;
        }

        protected bool IsOptimizeRunning()
        {
            return IsOptimizeRunning(DefragmenterService);
        }

        /// <summary>
        /// Same test as IsAnalyzeRunning but for optimizing mode, without the per-drive logging.
        /// </summary>
        public static bool IsOptimizeRunning(IDefragmenterServiceClient defragmenterService)
        {
            var status = defragmenterService.GetStatus();
            if (status != null && status.Response == EResponse.Running && status.Requester == DefragRequester.User)
            {
                return status.Drives.Any(drive => drive.OptimizingMode);
            }

            return false;
        }

        /// <summary>
        /// Resolving the registered view first lets a receiver that registers when it is created
        /// exist in time. If the name is not registered, an error is logged and the message is
        /// still sent.
        /// </summary>
        protected void SendMessage<TMessage>(string viewName, TMessage msg)
        {
            if (Container.IsRegistered<object>(viewName))
            {
                Container.Resolve<object>(viewName);
            }
            else
            {
                Log.Error(LogModule.DalrotiaProtect, string.Format("Cannot resolve message receiver {0} for message {1}", viewName, msg));
            }

            Messenger.Default.Send(msg);
        }

        /// <summary>
        /// Switches the main defragmenter view model to the named page when the container returns
        /// one.
        /// </summary>
        protected void ShowPage(string viewName)
        {
            var defragmenterMainViewModel = Container.Resolve<object>("DefragmenterMainViewModel");
            if (defragmenterMainViewModel != null)
            {
                ((DefragmenterMainViewModel)defragmenterMainViewModel).SetActivePage(viewName);
            }
        }

        /// <summary>
        /// Clears the defragmenter's active page, then switches the main window content to
        /// DiskToolsBoardProxy without the flag given as false.
        /// </summary>
        protected void Exit()
        {
            var defragmenterMainViewModel = Container.Resolve<object>("DefragmenterMainViewModel");
            if (defragmenterMainViewModel != null)
            {
                ((DefragmenterMainViewModel)defragmenterMainViewModel).ActivePage = null;
            }

            var mainWindowViewModel = (MainWindowViewModel)Container.Resolve<object>("MainWindowViewModel");
            mainWindowViewModel.SetContentView("DiskToolsBoardProxy", false);
        }

        /// <summary>
        /// Cancels only while a user-requested analyze or optimize runs, and each check makes its
        /// own GetStatus call. The flag is set before the service call, so the poll's finished
        /// callback reports a cancel.
        /// </summary>
        protected void CancelDefragmenter()
        {
            if (IsAnalyzeRunning() || IsOptimizeRunning())
            {
                Log.Verbose(LogModule.DalrotiaProtect, "<Defragmenter> Canceling defragmenter");
                _getStatusPollCanceled = true;

                DefragmenterService.Cancel(new CancelDefragmenterArgs
                {
                    Requester = DefragRequester.User,
                });
            }
        }
    }
}
