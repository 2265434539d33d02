/*
 * Holds the settings window's tab list and its selected index. OnContainerSet builds the list, a
 * single General tab whose content is resolved from the container by key when GetContentFunc is
 * called. OnShowView and OnHideView pass visibility on to each tab's view model, found by
 * appending "ViewModel" to the tab key. SetActiveTab accepts a key, an index or a SettingsPages
 * value, and every form ends in the index overload, which ignores out-of-range or unchanged
 * indexes.
 */
using System;
using System.Collections.ObjectModel;
using Dalrotia.PrivacyPal.Core.Contracts;
using Dalrotia.PrivacyPal.Infrastructure.Presentation;
using Dalrotia.PrivacyPal.UI.Common;
using Dalrotia.PrivacyPal.UI.Resources.Text;
using Microsoft.Practices.Unity;

namespace Dalrotia.PrivacyPal.UI.ViewModels
{
    public class SettingsViewModel : ViewModel2, IViewModelEvents
    {
        #region members
        /// <summary>
        /// Index into _settingsInfos; reset to 0 whenever the container is set.
        /// </summary>
        private int _selectedTab;
        private ObservableCollection<SettingsTabinfo> _settingsInfos;
        #endregion

        protected override void OnContainerSet()
        {
            base.OnContainerSet();

            _selectedTab = 0;

            InitializeSettingsTabs();
        }

        private void InitializeSettingsTabs()
        {
            _settingsInfos = new ObservableCollection<SettingsTabinfo>
            {
                new SettingsTabinfo
                {
                    ViewKey = "SettingsGeneralPage",
                    Header = Localization.General,
                    GetContentFunc = () => Container.Resolve<object>("SettingsGeneralPage")
                }
            };
        }

        #region IViewModelEvents Members

        public bool OnShowView()
        {
            if (_settingsInfos != null)
            {
                foreach (var item in _settingsInfos)
                {
                    var fullViewName = string.Format("{0}ViewModel", item.ViewKey);
                    // Only registered names are resolved, so a tab with no view model registration
                    // is skipped; for example, key "SettingsGeneralPage" looks up
                    // "SettingsGeneralPageViewModel".
                    if (Container.IsRegistered<object>(fullViewName))
                    {
                        var viewModel = Container.Resolve<object>(fullViewName);
                        if (viewModel is IViewModelEvents)
                        {
                            ((IViewModelEvents) viewModel).OnShowView();
                        }
                    }
                }
            }
            return true;
        }

        public void OnHideView()
        {
            if (_settingsInfos != null)
            {
                foreach (var item in _settingsInfos)
                {
                    var fullViewName = string.Format("{0}ViewModel", item.ViewKey);
                    if (Container.IsRegistered<object>(fullViewName))
                    {
                        var viewModel = Container.Resolve<object>(fullViewName);
                        if (viewModel is IViewModelEvents)
                        {                            
                            ((IViewModelEvents) viewModel).OnHideView();
                        }
                    }
                }
            }
        }

        #endregion

        /// <summary>
        /// Searches by exact, case-sensitive key and must be called after OnContainerSet has built
        /// the list; an unknown key leaves the selection unchanged.
        /// </summary>
        public void SetActiveTab(string viewKey)
        {
            for (int i = 0; i < _settingsInfos.Count; i++)
            {
                if(_settingsInfos[i].ViewKey.Equals(viewKey))
                {
                    SetActiveTab(i);
                    return;
                }
            }
        }

        public void SetActiveTab(int viewIndex)
        {
            // Returns without notifying when the index is out of range or already selected; with
            // the single tab, index 1 is ignored, and index 0 is ignored while it is selected.
            if (viewIndex < 0 || viewIndex >= _settingsInfos.Count || viewIndex == _selectedTab)
                return;

            _selectedTab = viewIndex;
            Update("SelectedTab");
        }

        public void SetActiveTab(SettingsPages page)
        {
            // Casts the enum to its numeric value and uses it as the tab position.
            SetActiveTab((int)page);
        }

        public int SelectedTab
        {
            get { return _selectedTab; }
            // Stores the value for binding without range checks or a change notification.
            set { _selectedTab = value; }
        }

        public object SettingsInfos
        {
            get { return _settingsInfos; }
        }
    }
}
