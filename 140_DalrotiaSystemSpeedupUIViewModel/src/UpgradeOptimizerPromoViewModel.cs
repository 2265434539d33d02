/*
 * Drives a promotion for moving to Optimizer. Items supplies a subtitle followed by three
 * advantages. UpgradeCommand starts a migration helper from the common application data folder,
 * and NotNowCommand hides the promotion through the main window's overlay host. The
 * _upgradeCommandSuccessful flag is shared by the upgrade action and its can-execute check, and it
 * disables the button after a successful start.
 */
using System.Collections.Generic;
using System.Windows.Input;
using Dalrotia.SystemSpeedup.UI.Common;
using Dalrotia.SystemSpeedup.UI.Resources.Text;
using Dalrotia.SystemSpeedup.Infrastructure.Presentation;
using Microsoft.Practices.Unity;
using Dalrotia.SystemSpeedup.Core.Services.Interface;
using System;
using Dalrotia.SystemSpeedup.Core.Common.Library;
using System.IO;

namespace Dalrotia.SystemSpeedup.UI.ViewModels
{
    public class UpgradeOptimizerPromoViewModel : ViewModel2, ICanShow
    {
        /// <summary>
        /// Set only once Start returns without an exception. Nothing clears it, so the upgrade
        /// stays disabled for the life of this instance.
        /// </summary>
        bool _upgradeCommandSuccessful;

        [Dependency]
        public IMixpanelServiceClient MixpanelService { get; set; }

        public object Texts { get { return Container.Resolve<Localization>(); } }

        public List<string> Items
        {
            get
            {
                // A new list is built on each read from the current localized strings, in display
                // order.
                return new List<string>()
                       {
                           Localization.SwitchToOptimizerPromoSubTitle,
                           Localization.SwitchToOptimizerPromoAdvantage1, 
                           Localization.SwitchToOptimizerPromoAdvantage2,
                           Localization.SwitchToOptimizerPromoAdvantage3,
                       };
            }
        }

        public ICommand UpgradeCommand { get { return GetCommand("UpgradeCommand", () =>
        {
            MixpanelHelper.SendClickEvent(MixpanelService, "optimizer promo upgrade");
            // The path is built by plain concatenation onto the machine-wide application data
            // folder, so the folder must not end with a separator.
            var installerFileName = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + @"\Dalrotia\SystemSpeedup\Migration\Dalrotia.SystemSpeedup.UI.MigrationHelper.exe";
            try 
            {
                if (File.Exists(installerFileName))
                {
                    ProcessLauncher.Start(installerFileName, @"/MigrateToOptimizer");
                    _upgradeCommandSuccessful = true;
                }
                else
                {
                    // A missing file leaves the flag false, so the command stays enabled and the
                    // user can retry.
                    Log.Error(Dalrotia.Optimizer.Common.Tools.LogModule.UI, "Cannot install Optimizer: installer file is missing");
                }
            }
            catch(Exception exc)
            {
                // Exceptions from Start are logged and swallowed. The flag stays false, so the
                // command remains available.
                Log.Error(Dalrotia.Optimizer.Common.Tools.LogModule.UI, "Cannot install Optimizer: " + exc.Message);
            }
        }, () => !_upgradeCommandSuccessful); } }

        public ICommand NotNowCommand
        {
            get
            {
                return GetCommand("NotNowCommand", () =>
                    {
                        MixpanelHelper.SendClickEvent(MixpanelService, "optimizer promo not now");
                        // Uses the named "MainWindow" registration of the overlay host, not a
                        // default registration.
                        var vmHost = Container.Resolve<INewFeatureOverlay>("MainWindow");
                       
                        vmHost.HideNewFeature();
                    });
            }
        }

        /// <summary>
        /// No condition applies, so the promotion may always be shown.
        /// </summary>
        public bool CanShow()
        {
            return true;
        }
    }
}
