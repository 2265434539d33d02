using Dalrotia.SystemSpeedup.Core.Services.Interface;
using Microsoft.Practices.Unity;

namespace Dalrotia.SystemSpeedup.UI.Common
{
    /// <summary>
    /// Row shown as a checkbox. Value storage and conversion come unchanged from the base class.
    /// </summary>
    public class SettingsParameterCheckboxInfo : SettingsParameterInfo
    {
        public SettingsParameterCheckboxInfo(IUnityContainer container) : base(container)
        {
            Style = SettingsParameterStyle.Checkbox;
        }
    }
}
