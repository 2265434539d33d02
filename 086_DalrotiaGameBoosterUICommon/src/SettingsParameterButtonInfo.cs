/*
 * Describes a settings row that shows a button bound to ButtonCommand with ButtonText. It has no
 * stored setting: saving does nothing, and reading only falls back to Default.
 */
using System.Windows.Input;
using Microsoft.Practices.Unity;

namespace Dalrotia.GameBooster.UI.Common
{
    public class SettingsParameterButtonInfo : SettingsParameterInfo
    {
        public ICommand ButtonCommand { get; set; }
        public object ButtonText { get; set; }
        public SettingsParameterButtonInfo(IUnityContainer container)
            : base(container)
        {
            Style = SettingsParameterStyle.Button;
            Section = "";
            Key = "";
            Value = 0;
            Default = 0;
        }
        protected override void SaveSetting() { }
        protected override void ReadSetting()
        {
            if (_value == null)
            {
                _value = Default;
            }
        }
    }
}
