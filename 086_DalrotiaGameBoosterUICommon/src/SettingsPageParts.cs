// The settings tab, expander and page-description rows the settings view models build (missing from
// GameBooster; written after Optimizer's 039 copies, which derive from Optimizer's own SettingsParameterInfo).
using System;
using System.Collections.ObjectModel;
using Microsoft.Practices.Unity;

namespace Dalrotia.GameBooster.UI.Common
{
    /// <summary>One settings tab; its content is built by GetContentFunc on each read.</summary>
    public class SettingsTabinfo
    {
        public string ViewKey { get; set; }
        public object Header { get; set; }
        public object Content => GetContentFunc();
        public Func<object> GetContentFunc { private get; set; }
    }

    /// <summary>A row that shows or hides Items; it has no setting of its own.</summary>
    public class SettingsParameterExpanderInfo : SettingsParameterInfo
    {
        public SettingsParameterExpanderInfo(IUnityContainer container) : base(container)
        {
            Style = SettingsParameterStyle.Expander;
            Section = "";
            Key = "";
        }

        public string StringExpanded { get; set; }
        public string StringCollapsed { get; set; }
        public ObservableCollection<SettingsParameterInfo> Items { get; set; }

        protected override void SaveSetting() { }
        protected override void ReadSetting() { }
    }

    /// <summary>The page's description text; never saved.</summary>
    public class SettingsParameterPageDescriptionInfo : SettingsParameterInfo
    {
        public SettingsParameterPageDescriptionInfo(IUnityContainer container) : base(container)
        {
            Style = SettingsParameterStyle.PageDescription;
        }

        protected override void SaveSetting() { }
        protected override void ReadSetting() { }
    }
}
