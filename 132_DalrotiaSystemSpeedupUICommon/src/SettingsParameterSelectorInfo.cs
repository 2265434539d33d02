/*
 * A combobox parameter that differs from its base only in reporting the Selector style.
 */
using Microsoft.Practices.Unity;

namespace Dalrotia.SystemSpeedup.UI.Common
{
    public class SettingsParameterSelectorInfo : SettingsParameterComboboxInfo
    {
        public SettingsParameterSelectorInfo(IUnityContainer container)
            : base(container)
        {
            Style = SettingsParameterStyle.Selector;
        }
    }
}
