using System;
using System.Windows;
using System.Windows.Input;

using Dalrotia.Optimizer.Core.Services.Interface;
using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Unity;

namespace Dalrotia.Optimizer.UI.Common
{
  /// <summary>
  /// Combobox entry. Value hides the base Value with "new", so only callers that see this type get
  /// the PRO badge blocking and the dependent refresh.
  /// </summary>
  public class SettingsParameterComboboxInfo : SettingsParameterInfo
  {
    public Object Items { get; set; }


    public SettingsParameterComboboxInfo(IUnityContainer container) : base(container)
    {
      Style = SettingsParameterStyle.Combobox;
    }

    protected virtual void OnActiveItemChanged()
    { }


    /// <summary>
    /// Each read builds a new command around the virtual hook, so subclasses only override
    /// OnActiveItemChanged.
    /// </summary>
    public ICommand ChangeActiveItem
      => new DelegateCommand(OnActiveItemChanged);


    /// <summary>
    /// Code that holds this object as SettingsParameterInfo reaches the base Value, not this one.
    /// </summary>
    public new Object Value
    {
      get
      {
        // A temporary reset is in progress, so return it as is
        if (_value as int? == -1)
          return _value;

        // The value has been changed but noValueChange SPIs should be blocked if a PRO badge is shown
        if (ProDefault != null && ProFeature != LicenseFeature.FreeFeature && NoValueChangeIfProBadgeVisible &&
            ShowProBadge)
          return ProDefault;

        // The value hasn't been set yet, set it now
        if (_value == null)
          ReadSetting();

        return _value;
      }
      set
      {
        // Nothing changed or value is null
        if (value == _value || value == null)
          return;

        // Value changed but noValueChange SPIs should be blocked if a PRO badge is shown
        if (ProFeature != LicenseFeature.FreeFeature && NoValueChangeIfProBadgeVisible && ShowProBadge)
        {
          // Fire PRO badge click command if one exist and is enabled
          if (ProBadgeCommand != null && ProBadgeCommand.CanExecute(null))
            ProBadgeCommand.Execute(null);

          // This is tricky because the possible null value has to be set before the BeginInvoke but the value
          // itself needs to be restored within it. Otherwise, it wouldn't work with types that leave the selected
          // index unchanged when assigned a null value and there wouldn't be an update that puts the old value back.
          // Thus, a temporary variable d is used to store the old/default content of the combobox.
          Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                                                                {
                                                                  var d = _value;
                                                                  // The getter returns -1 as is, so the first Update
                                                                  // pushes a value unlike the old one, and the second
                                                                  // Update then really restores it.
                                                                  _value = -1;
                                                                  Update("Value");
                                                                  _value = d;
                                                                  Update("Value");
                                                                }));
          // A blocked change neither saves nor touches _value.
          return;
        }

        // Set value, save and update
        _value = value;
        SaveSetting();
        Update("Value");

        // If applicable, refresh the dependent setting
        if (!string.IsNullOrWhiteSpace((string)Section))
          Messenger.Default.Send(new RefreshSettingsMessage((string)Section));
      }
    }
  }
}
