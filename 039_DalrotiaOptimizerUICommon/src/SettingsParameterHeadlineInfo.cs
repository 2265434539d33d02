/*
 * Display-only row for a section heading: it has no section or key, saving does nothing, and
 * reading only replaces a null value with the default 0.
 */
using Microsoft.Practices.Unity;

namespace Dalrotia.Optimizer.UI.Common
{
  public class SettingsParameterHeadlineInfo : SettingsParameterInfo
  {
    public SettingsParameterHeadlineInfo(IUnityContainer container) : base(container)
    {
      Style = SettingsParameterStyle.Headline;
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
  }
}
