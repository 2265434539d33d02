/*
 * Stores a checkbox setting as the string "1" or "0". With InverseValue set, the mapping is
 * flipped, so checked is saved as "0".
 */
using Microsoft.Practices.Unity;

namespace Dalrotia.GameBooster.UI.Common
{
    public class SettingsParameterCheckboxInfo : SettingsParameterInfo
    {
        public bool InverseValue { get; set; }

        public SettingsParameterCheckboxInfo(IUnityContainer container)
            : base(container)
        {
            Style = SettingsParameterStyle.Checkbox;
        }

        protected override string ValueToString(object value)
        {
            if (InverseValue)
            {
                return (bool)value ? "0" : "1";
            }
            else
            {
                return (bool)value ? "1" : "0";
            }
        }

        protected override object StringToValue(string value)
        {
            // Any string that is not the checked code reads as false. For example, null or "2" is
            // unchecked without inversion.
            return InverseValue ? "0".Equals(value) : "1".Equals(value);
        }
    }
}
