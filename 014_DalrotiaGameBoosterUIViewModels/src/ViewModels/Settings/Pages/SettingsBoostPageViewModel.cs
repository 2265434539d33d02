/*
 * Builds the Boost section of the settings page as an ordered list of parameter descriptors and
 * keeps it in step with broadcast messages. When the container is assigned, the base setup runs,
 * then one description header and five checkboxes that default to on are created, and the page
 * subscribes to RefreshSettingsMessage. A Boost refresh hands the list to ReloadItems. A License
 * refresh, and each showing of the view, hands it to UpdateProFeatures. Items is built before the
 * subscription, so the handler never sees it unset.
 */
namespace Dalrotia.GameBooster.UI.ViewModels.ViewModels.Settings.Pages
{
    using System.Collections.ObjectModel;

    using Dalrotia.GameBooster.Core.Contracts;
    using Dalrotia.GameBooster.Infrastructure.Presentation;
    using Dalrotia.GameBooster.UI.Common;
    using Dalrotia.GameBooster.UI.Resources.Text;

    using Microsoft.Practices.Unity;

    public class SettingsBoostPageViewModel : SettingsPagesBaseViewModel, IViewModelEvents
    {
        #region Members and Properties

        /// <summary>
        /// Filled by Unity property injection when the container builds up this instance, not by
        /// the constructor.
        /// </summary>
        [Dependency]
        public ISettingsService SettingsService { get; set; }

        /// <summary>
        /// Resolves Localization from the container on every read, so bindings get whatever
        /// instance its registration yields.
        /// </summary>
        public object Texts
        {
            get
            {
                return Container.Resolve<Localization>();
            }
        }

        protected override void OnContainerSet()
        {
            base.OnContainerSet();
            // Built here rather than in the constructor because each descriptor takes Container,
            // which is only available once it has been set.
            this.InitializeParameters();

            // Subscribes only after Items exists, so RefreshSettings can pass it on right away.
            Messenger.Default.Register<RefreshSettingsMessage>(this, this.RefreshSettings);
        }

        public ObservableCollection<SettingsParameterInfo> Items { get; set; }
        #endregion

        #region Methods

        /// <summary>
        /// Fills a local collection and assigns Items once at the end, so Items never holds a
        /// partly built list. The order of the Add calls is the order of Items. Every entry uses
        /// Section Boost with its own Key.
        /// </summary>
        private void InitializeParameters()
        {
            var parameters = new ObservableCollection<SettingsParameterInfo>();

            // The header entry carries only a description, with no Title or Default.
            parameters.Add(
                new SettingsParameterPageDescriptionInfo(this.Container)
                {
                    Description = Localization.SettingsBoostDescription,
                    Section = SettingsSections.Boost,
                    Key = "Description"
                });

            // Each checkbox defaults to true, so all five boost steps start switched on.
            parameters.Add(
                new SettingsParameterCheckboxInfo(this.Container)
                    {
                        Title = Localization.SettingsWindowsSettings,
                        Description = Localization.SettingsWindowsSettingsDescription,
                        Section = SettingsSections.Boost,
                        Key = "WindowsSettings",
                        Default = true
                    });

            parameters.Add(
                new SettingsParameterCheckboxInfo(this.Container)
                    {
                        Title = Localization.SettingsPowerProfile,
                        Description = Localization.SettingsPowerProfileDescription,
                        Section = SettingsSections.Boost,
                        Key = "PowerProfile",
                        Default = true
                    });

            parameters.Add(
                new SettingsParameterCheckboxInfo(this.Container)
                    {
                        Title = Localization.SettingsBackgroundApps,
                        Description = Localization.SettingsBackgroundAppsDescription,
                        Section = SettingsSections.Boost,
                        Key = "BackgroundApps",
                        Default = true
                    });

            parameters.Add(
                new SettingsParameterCheckboxInfo(this.Container)
                    {
                        Title = Localization.SettingsCloseServices,
                        Description = Localization.SettingsCloseServicesDescription,
                        Section = SettingsSections.Boost,
                        Key = "CloseServices",
                        Default = true
                    });

            parameters.Add(
                new SettingsParameterCheckboxInfo(this.Container)
                    {
                        Title = Localization.SettingsImproveNetwork,
                        Description = Localization.SettingsImproveNetworkDescription,
                        Section = SettingsSections.Boost,
                        Key = "ImproveNetwork",
                        Default = true
                    });

            this.Items = parameters;
        }

        /// <summary>
        /// The two checks are independent. Any message name other than Boost or License leaves the
        /// page untouched.
        /// </summary>
        private void RefreshSettings(RefreshSettingsMessage msg)
        {
            if (msg.Name == RefreshSettingsMessageName.Boost)
            {
                this.ReloadItems(this.Items);
            }

            if (msg.Name == RefreshSettingsMessageName.License)
            {
                this.UpdateProFeatures(this.Items);
            }
        }

        #endregion

        #region Implementation of IViewModelEvents

        /// <summary>
        /// Re-applies Pro state each time the page is shown, so a license change made while it was
        /// hidden takes effect. It always returns true.
        /// </summary>
        public bool OnShowView()
        {
            this.UpdateProFeatures(this.Items);

            return true;
        }

        /// <summary>
        /// Hiding the page needs no cleanup, and the subscription stays in place.
        /// </summary>
        public void OnHideView()
        {
        }

        #endregion
    }
}
