/*
 * Combo box setting that differs from its base only in using the Selector style.
 */
using Microsoft.Practices.Unity;

namespace Dalrotia.Optimizer.UI.Common
{
  public class SettingsParameterSelectorInfo : SettingsParameterComboboxInfo
  {
    public SettingsParameterSelectorInfo(IUnityContainer container) : base(container)
    {
      Style = SettingsParameterStyle.Selector;
    }
  }
}
