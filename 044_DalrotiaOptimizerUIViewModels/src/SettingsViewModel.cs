/*
 * Drives the settings window: it builds the list of tabs, tracks which one is selected and
 * forwards show and hide events to each tab's own view model. OnContainerSet resets the selection
 * to the first tab, creates the tab list and requests the file-or-folder exclusion list. The
 * SetActiveTab overloads and the show and hide handlers all work on that list afterwards. Tab
 * content is not created up front; it is resolved by name from the container when a tab asks for
 * it.
 */
using System;
using System.Collections.ObjectModel;
using System.Diagnostics;

using Dalrotia.Optimizer.Core.Services.Interface;
using Dalrotia.Optimizer.Infrastructure.Presentation;
using Dalrotia.Optimizer.UI.Common;
using Localization = Dalrotia.Optimizer.UI.Resources.Text.Localization;

using Microsoft.Practices.Unity;

namespace Dalrotia.Optimizer.UI.ViewModels
{
    public class SettingsViewModel : ViewModel2, IViewModelEvents
    {
        private int _selectedTab;
        ObservableCollection<SettingsTabinfo> _settingsInfos;

        /// <summary>
        /// Searches the tabs in order and selects the first whose ViewKey matches exactly; an
        /// unknown key changes nothing.
        /// </summary>
        public void SetActiveTab(string viewKey)
        {
            for (int index = 0; index < _settingsInfos.Count; ++index)
            {
                if (_settingsInfos[index].ViewKey.Equals(viewKey))
                {
                    this.SetActiveTab(index);
                    return;
                }
            }
        }

        /// <summary>
        /// Needs the tab list created in OnContainerSet. An index outside 0 to 6, or the index
        /// already selected, returns without raising a change. Otherwise the new index is stored
        /// and SelectedTab is reported as changed, for example when moving from 0 to 3.
        /// </summary>
        public void SetActiveTab(int viewIndex)
        {
            if (viewIndex < 0 || viewIndex >= _settingsInfos.Count || viewIndex == _selectedTab)
            {
                return;
            }

            _selectedTab = viewIndex;
            Update("SelectedTab");
        }
        
        /// <summary>
        /// Uses the enum's numeric value as the tab index, so its values have to follow the order
        /// of the tabs in InitializeSettingsTabs; a value past the last tab is ignored.
        /// </summary>
        public void SetActiveTab(SettingsPages page)
        {
            this.SetActiveTab((int)page);
        }
        

        [Dependency("Exclusions")]
        public object ExclusionList { get; set; }

        [Dependency]
        public IExclusionListServiceClient ExclusionListService { get; set; }

        public object Texts
        {
            get
            {
                return this.Container.Resolve<Localization>();
            }
        }

        /// <summary>
        /// The setter stores the value without calling Update, unlike SetActiveTab.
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

        protected override void OnContainerSet()
        {
            base.OnContainerSet();

            // no message are sent on tab changed and first tab is the selected tab
            _selectedTab = 0;
            this.InitializeSettingsTabs();
            // Requests the file-or-folder exclusion list for the Windows session the current
            // process runs in.
            this.ExclusionListService.GetList(new GetExclusionListRequest() { ExclusionType = ExclusionType.FileOrFolder, SessionId = Process.GetCurrentProcess().SessionId });
        }


        private void InitializeSettingsTabs()
        {
            // Seven tabs are built in a fixed order that defines their indexes, with General at 0
            // and Exclusions at 6. Each GetContentFunc resolves the page under the same name as
            // its ViewKey, and only when it is invoked.
            _settingsInfos = new ObservableCollection<SettingsTabinfo>()
            {
                new SettingsTabinfo()
                {
                    ViewKey = "SettingsGeneralPage",
                    Header = Localization.General,
                    GetContentFunc = () => { return this.Container.Resolve<object>("SettingsGeneralPage"); },
                },
                new SettingsTabinfo()
                {
                    ViewKey = "SettingsSystemCarePage",
                    Header = Localization.SystemCare,
                    GetContentFunc = () => { return this.Container.Resolve<object>("SettingsSystemCarePage"); },

                },
                new SettingsTabinfo() 
                {
                    ViewKey = "SettingsScannerPage",
                    Header = Localization.Scanner,
                    GetContentFunc = () => { return this.Container.Resolve<object>("SettingsScannerPage"); },
                },
                new SettingsTabinfo()
                {
                    ViewKey = "SettingsStartupPage",
                    Header = Localization.BootOptimizer,
                    GetContentFunc = () => { return this.Container.Resolve<object>("SettingsStartupPage"); },
                },
                new SettingsTabinfo()
                {
                    ViewKey = "SettingsPowerSchemesPage",
                    Header = Localization.PowerSchemes,
                    GetContentFunc = () => { return this.Container.Resolve<object>("SettingsPowerSchemesPage"); },
                },
                new SettingsTabinfo()
                {
                    ViewKey = "SettingsDesktopCleanerPage",
                    Header = Localization.DesktopCleaner,
                    GetContentFunc = () => { return this.Container.Resolve<object>("SettingsDesktopCleanerPage"); },
                },
                new SettingsTabinfo()
                {
                    ViewKey = "SettingsExclusionsPage",
                    Header = Localization.Exclusions,
                    GetContentFunc = () => { return this.Container.Resolve<object>("SettingsExclusionsPage"); },
                }
            };
        }

        /// <summary>
        /// Each tab's view model is found by the naming rule ViewKey plus ViewModel, so
        /// SettingsGeneralPage becomes SettingsGeneralPageViewModel. Tabs without such a
        /// registration, or whose view model lacks IViewModelEvents, are skipped. The children's
        /// return values are ignored, and this always returns true, even when the tab list does not
        /// exist yet.
        /// </summary>
        public bool OnShowView()
        {
            if (_settingsInfos != null)
            {
                foreach (var item in _settingsInfos)
                {
                    var viewModelName = item.ViewKey + "ViewModel";
                    if (this.Container.IsRegistered<object>(viewModelName))
                    {
                        var viewModel = this.Container.Resolve<object>(viewModelName);
                        if (viewModel is IViewModelEvents)
                        {
                            (viewModel as IViewModelEvents).OnShowView();
                        }
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Mirrors OnShowView with the same lookup rule, forwarding OnHideView to each registered
        /// tab view model that implements IViewModelEvents.
        /// </summary>
        public void OnHideView()
        {
            if (_settingsInfos != null)
            {
                foreach (var item in _settingsInfos)
                {
                    var viewModelName = item.ViewKey + "ViewModel";
                    if (this.Container.IsRegistered<object>(viewModelName))
                    {
                        var viewModel = this.Container.Resolve<object>(viewModelName);
                        if (viewModel is IViewModelEvents)
                        {
                            (viewModel as IViewModelEvents).OnHideView();
                        }
                    }
                }
            }
        }
    }
}
