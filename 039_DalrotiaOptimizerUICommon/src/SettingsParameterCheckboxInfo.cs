/*
 * Checkbox setting that stores its bool as "1" or "0". InverseValue swaps the mapping, so a
 * checked box stores "0".
 */
using Microsoft.Practices.Unity;

namespace Dalrotia.Optimizer.UI.Common
{
  public class SettingsParameterCheckboxInfo : SettingsParameterInfo
  {
    public bool InverseValue { get; set; }


    public SettingsParameterCheckboxInfo(IUnityContainer container) : base(container)
    {
      Style = SettingsParameterStyle.Checkbox;
    }


    protected override void ReadSetting()
    {
      base.ReadSetting();
      // A setting that is not Accessible always reads as unchecked, whatever is stored.
      _value = Accessible && (bool)_value;
    }

    protected override string ValueToString(object value)
    {
      return InverseValue ? (!((bool)value) ? "1" : "0") : ( !((bool)value) ? "0" : "1" );
    }

    protected override object StringToValue(string value)
    {
      return InverseValue ? "0".Equals(value) : "1".Equals(value);
    }
  }
}
