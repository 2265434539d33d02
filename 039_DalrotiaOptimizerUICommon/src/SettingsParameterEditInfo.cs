/*
 * Plain edit-field setting whose value must parse as an integer. Its caption is split at "[]" into
 * the text before and after the box.
 */
using System;

using Microsoft.Practices.Unity;

namespace Dalrotia.Optimizer.UI.Common
{
  public class SettingsParameterEditInfo : SettingsParameterInfo
  {
    public object TitleAfter { get; set; }


    public SettingsParameterEditInfo(IUnityContainer container) : base(container)
    {
      Style = SettingsParameterStyle.Edit;
    }


    private object ValidateValue(object value)
    {
      int valueInt;
      return int.TryParse(value.ToString(), out valueInt) ? value : null;
    }

    protected override void SaveSetting()
    {
      // Validation runs just before saving, so a non-integer value becomes null before
      // base.SaveSetting stores it.
      _value = ValidateValue(_value);
      base.SaveSetting();
    }


    public string FullTitle
    {
      set
      {
        // For example, "Keep [] days" gives Title "Keep" and TitleAfter "days".
        var i = value.IndexOf("[]", StringComparison.CurrentCultureIgnoreCase);
        if (i >= 0)
        {
          Title = value.Remove(i).Trim();
          TitleAfter = value.Substring(i+2).Trim();
        }
        else
        {
          Title = value;
          TitleAfter = "";
        }
      }
    }
  }
}
