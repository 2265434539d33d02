/*
 * Describes a headline row with an empty Section and Key and a Value and Default of 0. Saving does
 * nothing, and reading only fills a null _value from Default.
 */
using Microsoft.Practices.Unity;

namespace Dalrotia.SystemSpeedup.UI.Common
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

        protected override void SaveSetting()
        {
            // not implemented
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
