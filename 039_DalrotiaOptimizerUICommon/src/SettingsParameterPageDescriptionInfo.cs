namespace Dalrotia.Optimizer.UI.Common
{
    /// <summary>
    /// Represents a settings parameter of PageDescription style.
    /// </summary>
    public class SettingsParameterPageDescriptionInfo : SettingsParameterInfo
    {
        /// <summary>
        /// Creates an instance.
        /// </summary>
        public SettingsParameterPageDescriptionInfo(Microsoft.Practices.Unity.IUnityContainer container)
            : base(container)
        {
            // A description row has no backing setting, so its section and key stay empty and
            // saving does nothing.
            Style = SettingsParameterStyle.PageDescription;
            Section = "";
            Key = "";
            Value = 0;
            Default = 0;
        }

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
            // Only Default fills the value, and only when nothing is set yet.
            if (_value == null)
            {
                _value = Default;
            }
        }
    }
}
