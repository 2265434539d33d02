/*
 * Read-only text row: nothing is saved, and a missing value falls back to Default, which the
 * constructor sets to 0 along with Value.
 */
using Microsoft.Practices.Unity;

namespace Dalrotia.SystemSpeedup.UI.Common
{
    public class SettingsParameterPageDescriptionInfo : SettingsParameterInfo
    {
        public SettingsParameterPageDescriptionInfo(IUnityContainer container) : base(container)
        {
            Style = SettingsParameterStyle.PageDescription;
            Section = "";
            Key = "";
            // Section is empty by now, so this assignment through the setter sends no refresh
            // message.
            Value = 0;
            Default = 0;
        }

        protected override void SaveSetting()
        {
        }

        protected override void ReadSetting()
        {
            if (_value == null)
            {
                _value = Default;
            }
        }
    }
}
