/*
 * Shows the scan-issues popup, either as a notification or as a result popup, using values read
 * from the command line. CreateDialog registers and resolves a named singleton view model and
 * dialog, fills in the issue count and formatted size, reports feature use and hooks a Closed
 * handler. For notification popups that handler opens the main UI or rewrites the per-user
 * notification period in the registry, then raises the release notice.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows;
using Dalrotia.Optimizer.Common.Tools;
using Dalrotia.SystemSpeedup.Core.Common.Library;
using Dalrotia.SystemSpeedup.UI.Common;
using Dalrotia.SystemSpeedup.UI.Styles.Standard;
using Dalrotia.SystemSpeedup.UI.ViewModels;
using Dalrotia.SystemSpeedup.UI.Views;
using Microsoft.Practices.Unity;

namespace Dalrotia.SystemSpeedup.UI.Popup
{
    public class IssuesDialogManager : DialogManager
    {
        /// <summary>
        /// Path.Combine joins with a backslash, which also separates registry subkeys; the first
        /// key supplies the default period, while the user key is both read and written.
        /// </summary>
        private static readonly string SystemCareKey = Path.Combine(GlobalDefinitions.RegKey, @"SystemCare");
        private static readonly string SystemCareUserKey = Path.Combine(GlobalDefinitions.UserRegKey, @"SystemCare");

        private bool _isResultPopup;
        private long _issuesCount;
        private long _issuesSize;

        public IssuesDialogManager(IUnityContainer container)
            : base(container)
        {
            PopupType = PopupDialogType.SystemIssues;
        }

        public override void Initialize()
        {
            ShowDialog();
        }

        public override void Uninitialize() { }

        public override PopupDialog CreateDialog()
        {
            try
            {
                Container.RegisterType<object, IssuesWindowViewModel>(typeof (IssuesWindowViewModel).Name,
                    new ContainerControlledLifetimeManager());
                Container.RegisterType<IShow, PopupDialog>(PopupDialogType.SystemIssues.ToString(),
                    new ContainerControlledLifetimeManager(),
                    new InjectionConstructor(PopupDialogType.SystemIssues));

                var popupDialog = Container.Resolve<PopupDialog>(PopupDialogType.SystemIssues.ToString());
                var vmIssues = Container.Resolve<IssuesWindowViewModel>(typeof (IssuesWindowViewModel).Name);
                GetValuesFromCmdLine();

                vmIssues.IsResultPopup = _isResultPopup;
                popupDialog.Container = Container;
                popupDialog.Closed += (sender, args) =>
                {
                    // Result popups skip every registry update and only release.
                    if (!_isResultPopup)
                    {
                        // Update next approx. time
                        var notifyPeriodDefault = RegistryHelper.ReadInteger(SystemCareKey, "OnWatchNotificationDefaultPeriod", "4");

                        if (vmIssues.ActionButtonIsPressed)
                        {
                            Utils.ShowMainUi(AppStartPage.Home);
                        }
                        else if (vmIssues.GoToSettingIsClicked)
                        {
                            Utils.ShowMainUi(AppStartPage.Settings);
                        }
                        else
                        {
                            // Dismissing without any action doubles the user's current period,
                            // capped at 144: 4 becomes 8, and 100 becomes 200 then 144. The action
                            // button, settings link or DontShowAgain instead leave the default to
                            // be written.
                            if (!vmIssues.DontShowAgain)
                            {
                                int notifyCurr = RegistryHelper.ReadInteger(SystemCareUserKey, "OnWatchNotificationPeriod", notifyPeriodDefault);
                                notifyPeriodDefault = 2 * notifyCurr;

                                if (notifyPeriodDefault > 24 * 6) // Notify N times in 24 hours
                                    notifyPeriodDefault = 24 * 6;

                                Log.Info(LogModule.SystemCare, string.Format("Updating notification interval {0} -> {1} in session {2}",
                                    notifyCurr, notifyPeriodDefault, System.Diagnostics.Process.GetCurrentProcess().SessionId));
                            }
                        }
                        // Runs on every non-result close, so the user value is always overwritten
                        // with either the doubled or the default period.
                        RegistryHelper.WriteInteger(SystemCareUserKey, "OnWatchNotificationPeriod", notifyPeriodDefault);
                    }
                    ReleaseDialog();
                };

                // This is the same named singleton as vmIssues, so these values land on the
                // instance the close handler reads.
                var vm = Container.Resolve<IssuesWindowViewModel>(typeof (IssuesWindowViewModel).Name);
                vm.IssuesCount = _issuesCount;
                // Sizes of 1048576 or less display as "0": 1048576 itself gives "0", while 2097152
                // is formatted by FileSizeConverter.
                if (_issuesSize > 1048576L)
                {
                    vm.IssuesSize = (string)new FileSizeConverter().Convert(_issuesSize, null, null, CultureInfo.InvariantCulture);
                }
                else
                {
                    vm.IssuesSize = "0";
                }
                // Called after parsing because the reported feature depends on _isResultPopup.
                NotifyFeatureUsed();

                return popupDialog;
            }
            catch (Exception ex)
            {
                Log.Error(LogModule.IssuesWindow, "Can't create IssuesWindow, " + ex.Message);
                return null;
            }
        }

        private void NotifyFeatureUsed()
        {
            var vm = Container.Resolve<IssuesWindowViewModel>(typeof (IssuesWindowViewModel).Name);
            vm.NotifyMixpanelFeatureUsed(_isResultPopup ? FeatureUsedFeature.ScanAndFixPopupResult : FeatureUsedFeature.ScanAndFixPopupNotification);
        }

        private void GetValuesFromCmdLine()
        {
            _isResultPopup = false;
            _issuesCount = 0;
            _issuesSize = 0;

            string[] args = Environment.GetCommandLineArgs();

            // Indexes 2 to 4 are read, so fewer than 5 entries leaves the flag false and count and
            // size at 0, and a notification popup is still created.
            if (args.Count() < 5)
            {
                Log.Error(LogModule.SystemCare, "Wrong IssuesWindow arguments (" + args.Count() + ")");
                return;
            }

            try
            {
                // Conversion stops at the first bad value and keeps the fields already set; only 1
                // marks a result popup, and Int64 count and size accept negatives.
                _isResultPopup = Convert.ToUInt32(args[2]) == 1;
                _issuesCount = Convert.ToInt64(args[3]);
                _issuesSize = Convert.ToInt64(args[4]);
            }
            catch (Exception ex)
            {
                Log.Error(LogModule.SystemCare, "Invalid IssuesWindow arguments: " + ex.Message);
            }
        }
    }
}
