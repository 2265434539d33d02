/*
 * Hosts the settings window's tabs. When the container is set, the selection entry starts at 0 and
 * four tabs are built, each with a view key, a localized header and a factory that resolves its
 * page view by that key. Showing or hiding the window forwards the event to each tab's view model
 * found under the key plus "ViewModel", as long as that view model implements IViewModelEvents.
 * The exclusions page view model is injected as ExclusionList.
 */
using Dalrotia.GameBooster.Infrastructure.Common;
using Dalrotia.GameBooster.Infrastructure.Presentation;
using Dalrotia.GameBooster.UI.Common;
using Dalrotia.GameBooster.UI.Resources.Text;
using Microsoft.Practices.Unity;
using System.Collections.ObjectModel;

namespace Dalrotia.GameBooster.UI.ViewModels
{
    public class SettingsViewModel : ViewModel, IViewModelEvents
    {
        /// <summary>
        /// Members of these private enums serve as keys for the base class indexer, which stores
        /// the tab list and the selection.
        /// </summary>
        private enum _collection
        {
            SettingsInfos,
        }

        private enum _selection
        {
            SelectedTab,
        }

        private int selectedTabIndex;

        protected override void OnContainerSet()
        {
            base.OnContainerSet();

            // 0 is the position of the General tab in the list built next.
            this[_selection.SelectedTab] = 0;

            initializeSettingsTabs();
        }

        private void initializeSettingsTabs()
        {
            this[_collection.SettingsInfos] = new ObservableCollection<SettingsTabinfo>
            {
                new SettingsTabinfo
                {
                    ViewKey = "SettingsGeneralPage",
                    Header = Localization.General,
                    GetContentFunc = () => Container.Resolve<object>("SettingsGeneralPage"),
                },
                new SettingsTabinfo
                {
                    ViewKey = "SettingsBoostPage",
                    Header = Localization.SettingsBoost,
                    GetContentFunc = () => Container.Resolve<object>("SettingsBoostPage"),
                },
                new SettingsTabinfo
                {
                    ViewKey = "SettingsRestorePage",
                    Header = Localization.SettingsRestore,
                    GetContentFunc = () => Container.Resolve<object>("SettingsRestorePage"),
                },
                new SettingsTabinfo
                {
                    ViewKey = "SettingsExclusionsPage",
                    Header = Localization.SettingsExclusions,
                    GetContentFunc = () => Container.Resolve<object>("SettingsExclusionsPage"),
                },
            };
        }

        public bool OnShowView()
        {
            if (this[_collection.SettingsInfos] != null)
            {
                foreach(SettingsTabinfo settingsTabinfo in (ObservableCollection<SettingsTabinfo>)this[_collection.SettingsInfos])
                {
                    // For example, "SettingsGeneralPage" becomes "SettingsGeneralPageViewModel".
                    string viewModelKey = settingsTabinfo.ViewKey + "ViewModel";

                    // Tabs whose view model is not registered under that name are skipped.
                    if (Container.IsRegistered<object>(viewModelKey))
                    {
                        var item = Container.Resolve<object>(viewModelKey);

                        // Only view models implementing IViewModelEvents are notified, and the
                        // bool result of their OnShowView is ignored here.
                        if (item is IViewModelEvents)
                        {
                            ((IViewModelEvents)item).OnShowView();
                        }

                    }
                }
            }

            return true;
        }

        public void OnHideView()
        {
            if (this[_collection.SettingsInfos] != null)
            {
                foreach (SettingsTabinfo settingsTabinfo in (ObservableCollection<SettingsTabinfo>)this[_collection.SettingsInfos])
                {
                    string viewModelKey = settingsTabinfo.ViewKey + "ViewModel";

                    if (Container.IsRegistered<object>(viewModelKey))
                    {
                        var item = Container.Resolve<object>(viewModelKey);

                        if (item is IViewModelEvents)
                        {
                            ((IViewModelEvents)item).OnHideView();
                        }

                    }
                }
            }
        }


        public object Texts { get { return Container.Resolve<Localization>(); } }

        public int SelectedTabIndex
        {
            get
            {
                return selectedTabIndex;
            }
            set
            {
                selectedTabIndex = value;
                Update("SelectedTabIndex");
            }
        }

        /// <summary>
        /// The named registration uses ContainerControlledLifetimeManager, so this is the one
        /// shared exclusions page view model instance.
        /// </summary>
        [Dependency("Exclusions")]
        public object ExclusionList { get; set; }
    }
}
