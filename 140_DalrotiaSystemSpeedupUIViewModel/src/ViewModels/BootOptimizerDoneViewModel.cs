/*
 * Backs the screen shown when a boot optimization run ends. It listens on the shared messenger for
 * the finish message and for the count of startup entries that need a paid license, then raises
 * change notifications so the bound title, subtitle, license flag and upsell text are read again.
 * Both registrations happen in OnContainerSet. DoneCommand sends a click event and switches the
 * parent boot optimizer view model back to its dashboard page, and GetProCommand opens the upgrade
 * page.
 */
using Dalrotia.SystemSpeedup.Core.Common.Library;
using Dalrotia.SystemSpeedup.Infrastructure.Presentation;
using Dalrotia.SystemSpeedup.UI.Resources.Text;
using Dalrotia.SystemSpeedup.UI.Common.Messaging;
using System.Windows.Input;
using Dalrotia.SystemSpeedup.UI.Common;
using Microsoft.Practices.Unity;

namespace Dalrotia.SystemSpeedup.UI.ViewModels.ViewModels
{
    public class BootOptimizerDoneViewModel : ViewModel2, IViewModelEvents
    {
        /// <summary>
        /// Set by the finish message and used to choose between the cancelled and finished wording.
        /// It starts as false, so before any message arrives the finished wording is shown.
        /// </summary>
        bool _cancelled;
        /// <summary>
        /// Startup entry count from the pro items message; while it is zero, the generic upsell
        /// text is used.
        /// </summary>
        int _proStartupEntries;

        [Microsoft.Practices.Unity.Dependency]
        public Core.Services.Interface.IMixpanelServiceClient MixpanelService { get; set; }
        [Microsoft.Practices.Unity.Dependency]
        public Core.Services.Interface.ILicenseServiceClient LicenseService { get; set; }

        protected override void OnContainerSet()
        {
            base.OnContainerSet();
            Messenger.Default.Register<BootOptimizerOptimizationFinishedMessage>(this, OnOptimizationFinishedMessage);
            Messenger.Default.Register<BootOptimizerFoundProItemsMessage>(this, OnBootOptimizerFoundProItemsMessage);
        }

        public object Texts
        {
            get { return Container.Resolve<Localization>(); }
        }

        /// <summary>Title</summary>
        public string Title
        {
            get
            {
                return _cancelled ? Localization.BootOptimizerDoneTitleCancelled : Localization.BootOptimizerDoneTitleFinished;
            }
        }

        /// <summary>Subtitle</summary>
        public string Subtitle
        {
            get
            {
                return _cancelled ? Localization.BootOptimizerDoneSubtitleCancelled : Localization.BootOptimizerDoneSubtitleFinished;
            }
        }

        public ICommand DoneCommand
        {
            get
            {
                return GetCommand("DoneCommand", () =>
                {
                    MixpanelHelper.SendClickEvent(MixpanelService, "boot time done");
                    //close this page and return to previous
                    var vm = Container.Resolve<object>("BootOptimizerViewModel") as BootOptimizerViewModel;
                    // The parent is resolved by its registered name and cast; if that registration
                    // is not a BootOptimizerViewModel, the command does nothing further.
                    if (vm != null)
                        vm.SetActivePage("BootOptimizerDashboard");
                });
            }
        }

        void OnOptimizationFinishedMessage(BootOptimizerOptimizationFinishedMessage msg)
        {
            _cancelled = msg.Cancelled;
            Update(nameof(Title));
            Update(nameof(Subtitle));
            // Raised here so the view queries the license service again once the run ends.
            Update(nameof(IsProVersion));
            Update(nameof(PotentialOptimizingText));
        }

        void OnBootOptimizerFoundProItemsMessage(BootOptimizerFoundProItemsMessage msg)
        {
            _proStartupEntries = msg.ProStartupItems;
            Update(nameof(PotentialOptimizingText));
        }

        public bool OnShowView() {
            MixpanelHelper.SendShowScreenEvent(MixpanelService, "boot time done");
            return true;
        }

        public void OnHideView() {
        }

        public bool IsProVersion
        {
            get
            {
                // True exactly when the group policy feature reports None as its availability. The
                // service is queried on every read.
                var state = LicenseService.GetFeature(new Core.Services.Interface.LicenseFeatureArgs
                {
                    Feature = Core.Services.Interface.LicenseFeature.BO_GROUP_POLICY
                }).Available == Core.Services.Interface.LicenseFeatureAvailable.None;

                return state;
            }
        }

        public string PotentialOptimizingText
        {
            get
            {
                // For example, with 3 entries the first string is formatted with 3; with zero or a
                // negative count, the second string is returned as is.
                if (_proStartupEntries > 0)
                {
                    return string.Format(Localization.BootDoneUpsellSubtitle1, _proStartupEntries);
                }
                else
                {
                    return Localization.BootDoneUpsellSubtitle2;
                }
            }
        }

        public ICommand GetProCommand
        {
            get
            {
                return GetCommand("GetProCommand", () =>
                {
                    Container.Resolve<Utilities.Free2PaidHelper>().ShowPage("boot time done get pro", ShowUpgradeNowMessageOrigin.BootOptimizer);
                });
            }
        }

    }
}
