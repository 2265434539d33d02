/*
 * Describes a headline row in the settings list. It has no section, key or persistence, and its
 * value only falls back to Default.
 */
using Microsoft.Practices.Unity;

namespace Dalrotia.GameBooster.UI.Common
{
    public class SettingsParameterHeadlineInfo : SettingsParameterInfo
    {
        public SettingsParameterHeadlineInfo(IUnityContainer container)
            : base(container)
        {
            Style = SettingsParameterStyle.Headline;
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
