/*
 * Drives a settings screen made of a fixed list of tabs, each pairing a view key, a localized
 * header and a delegate that resolves the tab's page from the container only when called.
 * OnContainerSet resets the selection to the first tab, builds that list and sends a request for
 * the exclusion list. The SetActiveTab overloads all end in the index version, which changes the
 * selection and raises "SelectedTab" only for a new, in-range index. OnShowView and OnHideView
 * pass the event on to each tab's view model found under the tab's key plus "ViewModel".
 */
using System;
using System.Collections.ObjectModel;
using System.Diagnostics;
using Dalrotia.SystemSpeedup.Core.Services.Interface;
using Dalrotia.SystemSpeedup.Infrastructure.Presentation;
using Dalrotia.SystemSpeedup.UI.Common;
using Dalrotia.SystemSpeedup.UI.Resources.Text;
using Microsoft.Practices.Unity;

namespace Dalrotia.SystemSpeedup.UI.ViewModels
{
    public class SettingsViewModel : ViewModel2, IViewModelEvents
    {
        /// <summary>
        /// Index into _settingsInfos of the tab shown; set to 0 in OnContainerSet and changed with
        /// notification only by SetActiveTab(int).
        /// </summary>
        private int _selectedTab;
        private ObservableCollection<SettingsTabinfo> _settingsInfos;

        /// <summary>
        /// Searches the tabs in order and selects the first whose ViewKey equals viewKey
        /// (case-sensitive string Equals); an unknown key leaves the selection as it is. The list
        /// is built in OnContainerSet, so this must not run before that.
        /// </summary>
        public void SetActiveTab(string viewKey)
        {
            for (int i = 0; i < _settingsInfos.Count; i++)
            {
                if (_settingsInfos[i].ViewKey.Equals(viewKey))
                {
                    SetActiveTab(i);
                    return;
                }
            }
        }

        public void SetActiveTab(int viewIndex)
        {
            // Negative or too-large indexes and the tab already selected are ignored, so
            // "SelectedTab" is raised only on a real change.
            if (viewIndex < 0 || viewIndex >= _settingsInfos.Count || viewIndex == _selectedTab)
            {
                return;
            }
           
            _selectedTab = viewIndex;
            Update("SelectedTab");            
        }

        /// <summary>
        /// The enum's numeric value is used directly as the list index, so SettingsPages must
        /// follow the order in InitializeSettingsTabs; for example, a value of 6 selects the
        /// SettingsExclusionsPage entry.
        /// </summary>
        public void SetActiveTab(SettingsPages page)
        {
            SetActiveTab((int)page);
        }

        [Dependency("Exclusions")]
        public object ExclusionList { get; set; }

        [Dependency]
        public IExclusionListServiceClient ExclusionListService { get; set; }

        public object Texts
        {
            get { return Container.Resolve<Localization>(); }
        }

        /// <summary>
        /// The setter stores the index without calling Update, unlike SetActiveTab(int), so a value
        /// written here raises no "SelectedTab" notification.
        /// </summary>
        public int SelectedTab
        {
            get { return _selectedTab; }
            set { _selectedTab = value; }
        }

        public object SettingsInfos
        {
            get { return _settingsInfos; }
        }

        /// <summary>
        /// Resets to the first tab and rebuilds the tab list, then asks ExclusionListService for
        /// the ExclusionForAll list of the current process's session; the reply is not handled in
        /// this method.
        /// </summary>
        protected override void OnContainerSet()
        {
            base.OnContainerSet();
            _selectedTab = 0;

            InitializeSettingsTabs();

            // Load exclusions
            ExclusionListService.GetList(new GetExclusionListRequest
            {
                ExclusionType = ExclusionType.ExclusionForAll,
                SessionId = Process.GetCurrentProcess().SessionId
            });
        }

        private void InitializeSettingsTabs()
        {
            // List order fixes each tab's index for SetActiveTab(int) and
            // SetActiveTab(SettingsPages). Each GetContentFunc resolves its page by name only when
            // invoked, not while this list is built.
            _settingsInfos = new ObservableCollection<SettingsTabinfo>
            {
                new SettingsTabinfo
                {
                    ViewKey = "SettingsGeneralPage",
                    Header = Localization.General,
                    GetContentFunc = delegate()  {  return Container.Resolve<object>("SettingsGeneralPage");}
                },
                new SettingsTabinfo
                {
                    ViewKey = "SettingsSystemCarePage",
                    Header = Localization.SystemCare,
                    GetContentFunc = delegate() { return  Container.Resolve<object>("SettingsSystemCarePage");}
                },
                new SettingsTabinfo
                {
                    ViewKey = "SettingsScannerPage",
                    Header = Localization.Scanner,
                    GetContentFunc = delegate() { return  Container.Resolve<object>("SettingsScannerPage");}
                },
                new SettingsTabinfo
                {
                    ViewKey = "SettingsStartupPage",
                    Header = Localization.BootOptimizer,
                    GetContentFunc = delegate() {  return Container.Resolve<object>("SettingsStartupPage");}
                },
                new SettingsTabinfo
                {
                    ViewKey = "SettingsPowerSchemesPage",
                    Header = Localization.PowerSchemes,
                    GetContentFunc = delegate() { return Container.Resolve<object>("SettingsPowerSchemesPage"); }
                },
                new SettingsTabinfo
                {
                    ViewKey = "SettingsDesktopCleanerPage",
                    Header = Localization.DesktopCleaner,
                    GetContentFunc = delegate () { return Container.Resolve<object>("SettingsDesktopCleanerPage"); }
                },
                new SettingsTabinfo
                {
                    ViewKey = "SettingsExclusionsPage",
                    Header = Localization.Exclusions,
                    GetContentFunc = delegate() { return  Container.Resolve<object>("SettingsExclusionsPage");}
                },
                new SettingsTabinfo
                {
                    ViewKey = "SettingsRealTimeOptimizerPage",
                    Header = Localization.RealTimeOptimizer,
                    GetContentFunc = delegate () {return Container.Resolve<object>("SettingsRealTimeOptimizerPage");}
                },
                new SettingsTabinfo
                {
                    ViewKey = "SettingsFileSearchPage",
                    Header = Localization.MenuFileSearch,
                    GetContentFunc = () => Container.Resolve<object>("SettingsFileSearchPage")
                }
            };
        }

        public bool OnShowView()
        {
            if (_settingsInfos != null)
            {
                foreach (SettingsTabinfo setting in _settingsInfos)
                {
                    // For example, "SettingsGeneralPage" gives "SettingsGeneralPageViewModel";
                    // tabs with no such registration, or whose resolved object does not implement
                    // IViewModelEvents, are skipped.
                    string viewModelKey = setting.ViewKey + "ViewModel";
                    if (Container.IsRegistered<object>(viewModelKey))
                    {
                        IViewModelEvents vm = Container.Resolve<object>(viewModelKey) as IViewModelEvents;
                        if (vm != null)
                        {
                            vm.OnShowView();
                        }
                    }
                }
            }
            // Returns true whatever the tab view models return from their own OnShowView.
            return true;
        }

        /// <summary>
        /// Mirrors OnShowView, forwarding OnHideView to each registered tab view model that
        /// implements IViewModelEvents.
        /// </summary>
        public void OnHideView()
        {
            if (_settingsInfos != null)
            {
                foreach (SettingsTabinfo setting in _settingsInfos)
                {
                    string viewModelKey = setting.ViewKey + "ViewModel";
                    if (Container.IsRegistered<object>(viewModelKey))
                    {
                        IViewModelEvents vm = Container.Resolve<object>(viewModelKey) as IViewModelEvents;
                        if (vm != null)
                        {
                            vm.OnHideView();
                        }
                    }
                }
            }
        }
    }
}
