/*
 * Checkbox with an edit field that takes free text instead of integers. Any value containing a
 * character invalid in a file name is rejected as null.
 */
using System.IO;

using Microsoft.Practices.Unity;

namespace Dalrotia.Optimizer.UI.Common
{
  public class SettingsParameterCheckboxInputInfo : SettingsParameterCheckboxEditInfo
  {
    protected override object ValidateValue(object value)
    {
      return value.ToString().IndexOfAny(Path.GetInvalidFileNameChars()) > -1 ? null : value;
    }

    public SettingsParameterCheckboxInputInfo(IUnityContainer container) : base(container)
    {
      Style = SettingsParameterStyle.CheckBoxInput;
    }
  }
}
