/*
 * Menu of three shredder tools. Each command logs a Mixpanel screen event, then asks the main
 * window view model to slide the tool's view in from the right. ToolsArePro reflects whether the
 * license grants shredder tools access. It is refreshed each time the view is shown and whenever a
 * license refresh message arrives. The handler for that message is registered once the container
 * is set.
 */
using Dalrotia.SystemSpeedup.Core.Services.Interface;
using Dalrotia.SystemSpeedup.Infrastructure.Presentation;
using Dalrotia.SystemSpeedup.UI.Common;
using Dalrotia.SystemSpeedup.UI.Resources.Text;
using Dalrotia.SystemSpeedup.UI.Styles.Standard;
using Microsoft.Practices.Unity;
using System.Windows.Input;

namespace Dalrotia.SystemSpeedup.UI.ViewModels
{
    public class ShreddingBoardViewModel : ViewModel2, IViewModelEvents
    {
        [Dependency] public IMixpanelServiceClient MixpanelService { get; set; }

        [Dependency] public ILicenseServiceClient LicenseService { get; set; }

        public object Texts
        {
            get { return Container.Resolve<Localization>(); }
        }

        /// <summary>
        /// Starts true until the first license check overwrites it.
        /// </summary>
        private bool _toolsArePro = true;
        public bool ToolsArePro
        {
            get
            {
                return _toolsArePro;
            }
            set
            {
                _toolsArePro = value;
                Update("ToolsArePro");
            }
        }

        public ICommand ShredderCommand
        {
            get
            {
                return GetCommand("ShredderCommand", () =>
                {
                    ShowTool("FileShredderMain", "tools file shredder");
                });
            }
        }

        public ICommand PartitionShredderCommand
        {
            get
            {
                return GetCommand("PartitionShredderCommand", () =>
                {
                    ShowTool("PartitionShredderMain", "tools partition shredder");
                });
            }
        }

        public ICommand FreeSpaceShredderCommand
        {
            get
            {
                return GetCommand("FreeSpaceShredderCommand", () =>
                {
                    ShowTool("FreeSpaceShredderMain", "tools free space shredder");
                });
            }
        }

        /// <summary>
        /// viewkey names the content view and mixpanelValue the logged screen. All three commands
        /// keep the blur and menu defaults, and the event is sent before the view switches.
        /// </summary>
        private void ShowTool(string viewkey, string mixpanelValue, bool blurBackground = true, bool showMenu = true)
        {
            MixpanelHelper.SendShowScreenEvent(MixpanelService, mixpanelValue);

            var mainView = Container.Resolve<object>("MainWindowViewModel");
            (mainView as MainWindowViewModel).SetContentView(viewkey, PanelAnimationInfo.Animation.SlideIn, PanelAnimationInfo.Direction.Right, duration: 0.5, blurDelay: 0, blurDuration: 0.5, blurBackground: blurBackground, showMenu: showMenu);
        }

        public void OnHideView()
        {

        }

        public bool OnShowView()
        {
            UpdateLicenseFeatures();

            return true;
        }
        
        private void UpdateLicenseFeatures()
        {
            var feature = LicenseService.GetFeature(new LicenseFeatureArgs() { Feature = LicenseFeature.ShredderToolsAccess });
            // Any nonzero Available counts as access, so 1 gives true and 0 gives false.
            ToolsArePro = feature.Available != 0;
        }


        protected override void OnContainerSet()
        {
            // Registers this instance with the messenger after the base class has handled the new
            // container.
            base.OnContainerSet();

            Dalrotia.SystemSpeedup.UI.Common.Messenger.Default.Register<RefreshSettingsMessage>(this, OnRefreshSettingsMessage);
        }

        private void OnRefreshSettingsMessage(RefreshSettingsMessage msg)
        {
            // Settings refreshes with other names are ignored. Besides ToolsArePro, change notices
            // go out for DiskAndFileTools and PrivacyAndEncryption.
            if (msg.Name == RefreshSettingsMessageName.License)
            {
                UpdateLicenseFeatures();
                Update("DiskAndFileTools");
                Update("PrivacyAndEncryption");
            }
        }
    }
}
