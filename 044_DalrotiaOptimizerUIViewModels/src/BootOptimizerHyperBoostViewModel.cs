/*
 * Drives the HyperBoost page of the boot optimizer. The page shows a list of precautions, and its
 * optimize command either asks the user to upgrade or starts the optimization by sending a
 * progress message. The license check runs in OnShowView and its result is cached in
 * _featureEnabled, so OnShowView must run before OptimizeCommand for a licensed user to get past
 * the upgrade prompt. Navigation and the app-close confirmation go through other view models that
 * are looked up by name in the container.
 */
using Dalrotia.Optimizer.Core.Services.Interface;
using Dalrotia.Optimizer.Infrastructure.Presentation;
using Dalrotia.Optimizer.UI.Common;
using Dalrotia.Optimizer.UI.Resources.Text;
using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Unity;
using System;
using System.Collections.Generic;
using System.Windows.Input;
using TaskFactory = Dalrotia.Optimizer.Core.Common.Library.TaskFactory;

namespace Dalrotia.Optimizer.UI.ViewModels
{
    public class BootOptimizerHyperBoostViewModel : ViewModel2, IViewModelEvents
    {
        #region Properties

        public object Texts => Container.Resolve<Localization>();

        [Dependency]
        public ILicenseServiceClient LicenseService { get; set; }

        #endregion

        #region Services implementation

        /// <summary>
        /// Resolves the progress view model by its type name once the container is available; the
        /// returned instance is not kept.
        /// </summary>
        protected override void OnContainerSet()
        {
            base.OnContainerSet();

            Container.Resolve<object>(typeof (BootOptimizerProgressViewModel).Name);
        }

        public List<string> Precautions
        {
            get
            {
                // Builds a new list on each read from three localized precaution strings.
                return new List<string>
                {
                    Localization.HyperBoostPrecaution1,
                    Localization.HyperBoostPrecaution2,
                    Localization.HyperBoostPrecaution3,
                };
            }
        }

        #endregion Services implementation

        #region Commands

        public ICommand OptimizeCommand => GetCommand("OptimizeCommand", () =>
        {
            // Until UpdateFeaturesEnabled has run, the flag is false, so this branch sends the
            // upgrade message with the HyperBoost origin and starts nothing.
            if (!_featureEnabled)
            {
                Messenger.Default.Send(new ShowUpgradeNowMessage
                {
                    Origin = ShowUpgradeNowMessageOrigin.HyperBoost
                });

                return;
            }

            var parent = Container.Resolve<object>("MainWindowViewModel") as MainWindowViewModel;
            if (parent != null)
            {
                // Gives the main window the shared close-confirmation callback before optimization
                // starts.
                parent.ConfirmCloseApp = Dalrotia.Optimizer.UI.Common.Utilities.ConfirmCloseApp;
            }

            // The progress message is sent from a background task. It opens the progress view at 0
            // in OptimizeProgress mode, with cancel shown and allowed, for HyperBoost.
            TaskFactory.Start("Start boot optimization",
                () =>
                {
                    Messenger.Default.Send(new BootOptimizerProgressShowMessage
                    {
                        Description = null,
                        Title = Localization.Optimizing,
                        Mode = BootOptimizerProgressShowMessageMode.OptimizeProgress,
                        Progress = 0,
                        CanBeCancelled = true,
                        ShowCancel = true,
                        OptimizeMode = BootOptimizeMode.HyperBoost,
                    });
                });
        });

        public ICommand BackCommand => GetCommand("BackCommand", () =>
        {
            var parent = Container.Resolve<object>("BootOptimizerViewModel") as BootOptimizerViewModel;
            if (parent != null)
            {
                parent.SetActivePage("BootOptimizerDashboard");
            }
        });

        #endregion Commands

        private bool _featureEnabled;

        private void UpdateFeaturesEnabled()
        {
            // Only Allowed counts as enabled; any other availability value leaves the feature off.
            _featureEnabled = LicenseService.GetFeature(new LicenseFeatureArgs
            {
                Feature = LicenseFeature.HyperBoost,
            }).Available == LicenseFeatureAvailable.Allowed;
        }

        public bool OnShowView()
        {
            UpdateFeaturesEnabled();
            return true;
        }

        public void OnHideView()
        {
        }
    }
}
