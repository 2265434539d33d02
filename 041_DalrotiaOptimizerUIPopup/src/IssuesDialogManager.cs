/*
 * Shows the privacy-issues popup from command-line values, either as an issues notice or as a
 * cleanup result. CreateDialog registers and resolves the dialog and view model, then parses mode,
 * count and size. It attaches a close handler that may open the main UI, formats the size for
 * display and reports a feature-used event. On any exception it logs and returns null, and the
 * dispatcher then exits the process.
 */
using System;
using System.Globalization;
using System.Linq;
using Dalrotia.Optimizer.Core.Common.Library;
using Dalrotia.Optimizer.UI.Common;
using Dalrotia.Optimizer.UI.Styles.Standard;
using Dalrotia.Optimizer.UI.Views;
using Dalrotia.Optimizer.UI.ViewModels;
using Dalrotia.Optimizer.Common.Tools;
using Microsoft.Practices.Unity;

namespace Dalrotia.Optimizer.UI.Popup
{
    public class IssuesDialogManager : DialogManager
    {
        /// <summary>
        /// These are set from command-line positions 2 to 4 and reset to false and zero at every
        /// parse.
        /// </summary>
        private bool _isResultPopup;
        private long _issuesCount;
        private long _issuesSize;

       public IssuesDialogManager(IUnityContainer container) : base(container)
        {
            PopupType = PopupDialogType.Issues;
        }
        /// <summary>
        /// Both flags passed to the base ShowDialog are false for this popup.
        /// </summary>
        public override void Initialize() { ShowDialog(false, false); }
        public override void Uninitialize()
        {
        }
        public override PopupDialog CreateDialog()
        {
            try
            {
                Container.RegisterType<object, IssuesWindowViewModel>(typeof(IssuesWindowViewModel).Name,
                    new ContainerControlledLifetimeManager());


                Container.RegisterType<IShow, PopupDialog>(PopupDialogType.Issues.ToString(),
                        new ContainerControlledLifetimeManager(),
                        new InjectionConstructor(PopupDialogType.Issues));

                var popupDialog = Container.Resolve<PopupDialog>(PopupDialogType.Issues.ToString());
                var vmIssues = Container.Resolve<IssuesWindowViewModel>(typeof(IssuesWindowViewModel).Name);

                // Parsing runs before IsResultPopup is set and before the close handler can read
                // _isResultPopup.
                GetValuesFromCmdLine();
                vmIssues.IsResultPopup = _isResultPopup;

                popupDialog.Container = Container;
                // In result mode, closing only releases the dialog. Otherwise the action button
                // opens privacy cleanup and the settings link opens options; if both were set,
                // both ShowMainUi calls run in that order.
                popupDialog.Closed += (sender, args) =>
                {
                if (!_isResultPopup)
                {
                    if (vmIssues.ActionButtonIsPressed)
                        Utils.ShowMainUi(AppStartPage.PrivacyCleanup);

                    if (vmIssues.GoToSettingIsClicked) 
                        Utils.ShowMainUi(AppStartPage.Options);
                    
                }
                  ReleaseDialog(); 
                };

                var vmIssue = Container.Resolve<IssuesWindowViewModel>(typeof(IssuesWindowViewModel).Name);
                vmIssue.IssuesCount = _issuesCount;

                // Sizes of 1048576 bytes (1 MiB) or less display as "0", so 500000 bytes shows 0.
                // Sizes of 1048577 and up go through FileSizeConverter with invariant culture.
                if (_issuesSize > 1048576)
                {
                    var converter = new FileSizeConverter();
                    vmIssue.IssuesSize = (string)converter.Convert(_issuesSize, null, null, CultureInfo.InvariantCulture);
                }
                else
                    vmIssue.IssuesSize = "0";

                // This runs after the values are parsed, so the reported event matches the mode.
                NotifyFeatureUsed();

                return popupDialog;
            }
            catch (Exception ex)
            {
                Log.Error(LogModule.IssuesPopup, "Can't create IssuesWindow, " + ex.Message);
                return null;
            }
        }

        private void NotifyFeatureUsed()
        {
            var vmIssue = Container.Resolve<IssuesWindowViewModel>(typeof(IssuesWindowViewModel).Name);
            // Result mode reports PrivacyCleanupPopupShown, and issue mode reports
            // PrivacyIssuePopupShown.
            vmIssue.NotifyMixpanelFeatureUsed((_isResultPopup) ? FeatureUsedFeature.PrivacyCleanupPopupShown : FeatureUsedFeature.PrivacyIssuePopupShown);
        }

        private void GetValuesFromCmdLine()
        {
            _isResultPopup = false;
            _issuesCount = 0;
            _issuesSize = 0;

            var args = Environment.GetCommandLineArgs();
            // Position 0 is the program and 1 is not read, so five entries are needed. Example:
            // app X 1 12 2097152 gives result mode, 12 issues and 2097152 bytes.
            if (args.Count() < 5)
            {
                Log.Error(LogModule.BootTimePopup, "Wrong IssuesWindow arguments (" + args.Count() + ")");
                return;
            }

            try
            {
                // Only exactly 1 selects result mode. A conversion failure keeps the fields set
                // before it, so a bad size keeps mode and count and leaves size 0.
                _isResultPopup = Convert.ToUInt32(args[2]) == 1;
                _issuesCount = Convert.ToInt64(args[3]);
                _issuesSize = Convert.ToInt64(args[4]);
            }
            catch (Exception ex)
            {
                Log.Error(LogModule.BootTimePopup, "Invalid IssuesWindow arguments: " + ex.Message);
            }
        }
    }
}
