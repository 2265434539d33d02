/*
 * Checkbox setting with a second description. HasDescription2 is true when that text, which must
 * be a string or null, is not blank.
 */
using System;

using Microsoft.Practices.Unity;

namespace Dalrotia.Optimizer.UI.Common
{
  public class SettingsParameterCheckboxInfo2 : SettingsParameterCheckboxInfo
  {
    public SettingsParameterCheckboxInfo2(IUnityContainer container) : base(container)
    {
    }


    public Object Description2 { get; set; }
    public Object HasDescription2 => !string.IsNullOrWhiteSpace((String) Description2);
  }
}
