using Dalrotia.SystemSpeedup.Core.Services.Interface;
using Microsoft.Practices.Unity;

namespace Dalrotia.SystemSpeedup.UI.Common
{
    /// <summary>
    /// Row shown as a checkbox; its value is a bool.
    /// </summary>
    public class SettingsParameterCheckboxInfo : SettingsParameterInfo
    {
        public SettingsParameterCheckboxInfo(IUnityContainer container) : base(container)
        {
            Style = SettingsParameterStyle.Checkbox;
        }

        // Stored as "1"/"0", the form the host reads (ReadSetting(...) == 1, ReadInteger); anything else reads unchecked.
        protected override string ValueToString(object value) => (bool)value ? "1" : "0";

        protected override object StringToValue(string value) => "1".Equals(value);
    }
}
