/*
 * Collapsible group row that carries child parameter rows in Items and its expanded state; its
 * SaveSetting and ReadSetting do nothing, so it never touches the settings store.
 */
using Microsoft.Practices.Unity;
using System.Collections.ObjectModel;

namespace Dalrotia.SystemSpeedup.UI.Common
{
    public class SettingsParameterExpanderInfo : SettingsParameterInfo
    {
        public SettingsParameterExpanderInfo(IUnityContainer container) : base(container)
        {
            Style = SettingsParameterStyle.Expander;
            Section = "";
            Key = "";
            // This goes through the Value setter, which calls the empty SaveSetting; Section is
            // already empty, so no refresh message is sent.
            Value = 0;
            Default = 0;
            Items = null;
            IsExpanded = false;
        }

        public string StringExpanded { get; set; }
        public string StringCollapsed { get; set; }

        public ObservableCollection<SettingsParameterInfo> Items { get; set; }

        public bool IsExpanded { get; set; }

        protected override void SaveSetting()
        {
        }

        protected override void ReadSetting()
        {
        }
    }
}
