using System.Collections.ObjectModel;

namespace Dalrotia.Optimizer.UI.Common
{
    /// <summary>
    /// Represents a settings parameter of Expander style.
    /// </summary>
    public class SettingsParameterExpanderInfo : SettingsParameterInfo
    {
        /// <summary>
        /// Creates an instance.
        /// </summary>
        public SettingsParameterExpanderInfo(Microsoft.Practices.Unity.IUnityContainer container)
            : base(container)
        {
            // Items stays null until assigned, and the expander starts collapsed.
            Style = SettingsParameterStyle.Expander;
            Section = "";
            Key = "";
            Value = 0;
            Default = 0;
            Items = null;
            IsExpanded = false;
        }

        /// <summary>
        /// Header texts, presumably picked by the view according to IsExpanded.
        /// </summary>
        public string StringExpanded { get; set; }

        public string StringCollapsed { get; set; }

        public ObservableCollection<SettingsParameterInfo> Items { get; set; }

        public bool IsExpanded { get; set; }

        /// <summary>
        /// Saves the setting value.
        /// </summary>
        protected override void SaveSetting()
        {
        }

        /// <summary>
        /// Reads the serring value.
        /// </summary>
        protected override void ReadSetting()
        {
        }
    }
}
