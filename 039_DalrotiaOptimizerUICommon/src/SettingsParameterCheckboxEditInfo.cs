/*
 * Checkbox setting with an extra edit field, stored under EditKey in the same section as the
 * checkbox. The field loads from the settings service on first read and is saved right after the
 * checkbox. Input that fails ValidateValue (here it must parse as an integer) leaves the field
 * null, and the stored value is then read back. FullTitle splits a caption at "[]" into the text
 * before and after the edit box.
 */
using System;

using Dalrotia.Optimizer.Core.Services.Interface;
using Microsoft.Practices.Unity;

namespace Dalrotia.Optimizer.UI.Common
{
  public class SettingsParameterCheckboxEditInfo : SettingsParameterCheckboxInfo
  {
    private object _editValue;

    public object TitleAfter { get; set; }
    public object EditDefault { get; set; }
    public object EditKey { get; set; }

    public SettingsParameterCheckboxEditInfo(IUnityContainer container) : base(container)
    {
      Style = SettingsParameterStyle.CheckBoxEdit;
    }


    /// <summary>
    /// Returns the input unchanged when its text parses as an int, and null otherwise.
    /// SettingsParameterCheckboxInputInfo overrides this to check file-name characters instead.
    /// </summary>
    protected virtual object ValidateValue(object value)
    {
      int valueInt;
      return int.TryParse(value.ToString(), out valueInt) ? value : null;
    }


    protected override void SaveSetting()
    {
      base.SaveSetting();

      // Reading EditValue here reloads the stored text if validation set the field to null. Blank
      // text is never written; the stored value is read back in its place.
      if (string.IsNullOrWhiteSpace(EditValue.ToString()))
      {
        ReadSetting();
        EditValue = _editValue;
      }
      else if (SettingsService != null)
      {
        SettingsService.SetValue(new SettingsSetArgs
                                 {
                                   Section = (string)Section,
                                   Key = (string)EditKey,
                                   Value = EditValue.ToString()
                                 });
      }
    }

    protected override void ReadSetting()
    {
      base.ReadSetting();
      if (SettingsService != null)
      {
        _editValue = SettingsService.GetValue(new SettingsGetArgs
                                              {
                                                Section = (string)Section,
                                                Key = (string)EditKey,
                                                Default = EditDefault.ToString()
                                              }).Value;
      }
    }

    public object EditValue
    {
      get
      {
        if (_editValue == null)
          ReadSetting();

        return _editValue;
      }
      set
      {
        // Nothing changed or value is null
        if (value == _editValue || _editValue == null)
          return;

        _editValue = ValidateValue(value);

        // Set value, save and update
        SaveSetting();
        Update("EditValue");
      }
    }

    public string FullTitle
    {
      set
      {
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

    public override void Reload()
    {
      base.Reload();
      Update("EditValue");
    }
  }
}
