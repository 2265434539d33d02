/*
 * Settings row shown as a button that stores nothing: it has no section or key, saving does
 * nothing, and reading only replaces a null value with the default 0.
 */
using System;
using System.Windows.Input;

using Microsoft.Practices.Unity;

namespace Dalrotia.Optimizer.UI.Common
{
  public class SettingsParameterButtonInfo : SettingsParameterInfo
  {
    public SettingsParameterButtonInfo(IUnityContainer container) : base(container)
    {
      Style = SettingsParameterStyle.Button;
      Section = "";
      Key = "";
      Value = 0;
      Default = 0;
    }


    protected override void SaveSetting()
    {
    }

    protected override void ReadSetting()
    {
      if (_value == null)
        _value = Default;
    }


    public ICommand ButtonCommand { get; set; }
    public Object ButtonText { get; set; }
  }
}
