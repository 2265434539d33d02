/*
 * Shows a boot time popup once the system signals it is ready through a marker file in the session
 * directory, then fills the popup with figures from the service's boot history. Initialize either
 * handles a marker already present at startup or starts a watcher whose callback does the same
 * work on a background task. Both paths delete the marker and check the user setting before asking
 * the dispatcher to show. CreateDialog runs when the dispatcher acts on that request and copies
 * the cached history figures into the view model, fetching them first if none are cached yet.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Dalrotia.SystemSpeedup.UI.Common;
using Dalrotia.SystemSpeedup.UI.ViewModels;
using Dalrotia.SystemSpeedup.UI.Views;
using Microsoft.Practices.Unity;
using Dalrotia.SystemSpeedup.Core.Common.Library;

namespace Dalrotia.SystemSpeedup.UI.Systray
{
    public class BootTimeDialogManager : DialogManager
    {
        /// <summary>
        /// Created only when the marker is absent at Initialize on Vista or later; otherwise it
        /// stays null, which Uninitialize checks.
        /// </summary>
        private SessionFileWatcher _bootTimeWatcher;
        private string _watchFileFullPath;

        /// <summary>
        /// Filled by GetBootTimeInfo and left at zero until a nonempty history arrives; a zero
        /// current time means no figures are available.
        /// </summary>
        private uint _bootTimeCurrent;
        private uint _bootTimeLastOptimized;
        private uint _bootTimeMin;
        private uint _bootTimeMax;

        public BootTimeDialogManager(IUnityContainer container): base(container)
        {
            // These values drive IsEnabled: the popup is requested only when the BootOptimizer
            // ShowBootTime setting reads as 1.
            Type = PopupDialogType.BootTime;
            SettingSectionName = Core.Services.Interface.SettingsSections.BootOptimizer;
            SettingName = Core.Services.Interface.BootOptimizerKeys.ShowBootTime;
            SettingDefault = Core.Services.Interface.Defaults.ShowBootTime;
        }

        public override void Initialize()
        {
            _watchFileFullPath = Path.Combine(UserModeHelper.FullSessionDir, "systemready.t");
            if (File.Exists(_watchFileFullPath))
            {
                // The marker is deleted before the setting check, so it is consumed even when the
                // popup is disabled.
                File.Delete(_watchFileFullPath);
                if (!IsEnabled())
                {
                    return;
                }

                // The history is not fetched here; CreateDialog fetches it when the dispatcher
                // builds the window.
                ShowDialog(autoClose: true);
            }
            else
            {
                if (!GlobalFunctions.IsVistaOrHigher())
                {
                    return;
                }

                // The first file event stops this watcher in OnBootTimeFound, so one marker leads
                // to one popup request.
                _bootTimeWatcher = new SessionFileWatcher("systemready.t", OnBootTimeFound);
            }
        }

        public override void Uninitialize()
        {
            if (_bootTimeWatcher != null)
            {
                _bootTimeWatcher.Stop();
            }
        }

        public override PopupDialog CreateDialog()
        {
            try
            {
                _container.RegisterType<object, BootTimeWindowViewModel>(typeof(BootTimeWindowViewModel).Name, new ContainerControlledLifetimeManager());
                _container.RegisterType<IShow, PopupDialog>(PopupDialogType.SystemBootTime.ToString(),
                new ContainerControlledLifetimeManager(),
                new InjectionConstructor(PopupDialogType.BootTime));
                var window = _container.Resolve<PopupDialog>(PopupDialogType.SystemBootTime.ToString());
                var vmBootTime = _container.Resolve<BootTimeWindowViewModel>(typeof(BootTimeWindowViewModel).Name);
                // (The popup view model (140) keeps "do not show again" itself: no InitDontShow.)

                window.Container = _container;
                // Closing starts the main application at the boot optimizer page if the action
                // button was pressed, and always sends the release notice so the dispatcher can
                // show queued popups.
                window.Closed += (sender, args) =>
                                     {
                                         if (vmBootTime.ActionButtonIsPressed)
                                         {
                                             ProcessLauncher.StartFromAssemblyLocation("Dalrotia.SystemSpeedup.UI.Application.exe", Utils.AppStartPageToParam(AppStartPage.BootOptimizer));
                                         }

                                         ReleaseDialog();
                                     };

                // Figures are fetched once and reused for later dialogs; if the fetch leaves the
                // current time at zero, the view model keeps its own values.
                if (_bootTimeCurrent == 0)
                {
                    GetBootTimeInfo();
                }

                if (_bootTimeCurrent != 0)
                {
                    vmBootTime.CurrentTime = _bootTimeCurrent;
                    vmBootTime.LastOptimizedTime = _bootTimeLastOptimized;
                    vmBootTime.MinTime = _bootTimeMin;
                    vmBootTime.MaxTime = _bootTimeMax;
                }

                return window;
            }
            catch (Exception exp)
            {
                // On any error null is returned, and the dispatcher then holds no open dialog.
                Log.Error(LogModule.SystrayMain, "Can't create BootTimeWindow, " + exp.Message);
            }

            return null;
        }

        private void OnBootTimeFound(object sender, FileSystemEventArgs args)
        {
            try
            {
                // Stopped first so further events for the same file do not repeat the work.
                _bootTimeWatcher.Stop();
                File.Delete(_watchFileFullPath);
                if (!IsEnabled())
                {
                    return;
                }

                // The service query runs off the watcher thread, and the popup is requested only
                // if the query produced a nonzero current time.
                TaskFactory.Start(MethodBase.GetCurrentMethod().Name,
                () =>
                {
                    GetBootTimeInfo();
                    if (_bootTimeCurrent != 0)
                    {
                        ShowDialog(autoClose: true);
                    }
                }, null);
            }
            catch (Exception exp)
            {
                Log.Error(LogModule.SystrayMain, "Failed to show boot time, " + exp.Message);
            }
        }

        private void GetBootTimeInfo()
        {
            const int BootTimeCount = 10;
            // Requests ten entries; a failed or unsupported call leaves the cached figures
            // unchanged.
            Core.Services.Interface.BootOptimizerHistoryResponse historyResponse = _container.Resolve<ServiceCommunicator>().GetBootHistory(BootTimeCount);
            if (historyResponse.Response == Core.Services.Interface.EResponse.E_CommunicationFailed || historyResponse.Response == Core.Services.Interface.EResponse.E_NotImplementedFunctionality)
            {
                return;
            }

            var rawHistory = historyResponse.HistoryVals;
            int historyItems = rawHistory.Count;
            if (historyItems > 0)
            {
                // With a last optimized index, only entries up to and including it count. Example:
                // history 30, 45, 40, 50 with index 2 gives slice 30, 45, 40, so last optimized
                // 40, current 30, min 30, max 45. Without an index all entries count.
                if (historyResponse.LastOptimizedIndex >= 0)
                {
                    historyItems = historyResponse.LastOptimizedIndex + 1;
                    _bootTimeLastOptimized = rawHistory[historyItems - 1];
                }

                int counter = 0;
                var formattedHistory = new List<uint>();
                foreach (var item in rawHistory)
                {
                    formattedHistory.Add(item);
                    if (++counter >= historyItems)
                    {
                        break;
                    }
                }

                // Entry zero is taken as the current boot.
                _bootTimeCurrent = formattedHistory[0];
                _bootTimeMin = formattedHistory.Min();
                _bootTimeMax = formattedHistory.Max();
            }
        }
    }
}
