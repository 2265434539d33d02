/*
 * Checkbox setting with two edit fields, each stored under its own key in the checkbox's section
 * and loaded on first read with its own default. Edits must parse as integers, and a rejected edit
 * leaves its field null. SaveSetting saves the checkbox first, then writes both fields only when
 * neither is blank. FullTitle splits a caption at up to two "[]" markers into the text before,
 * between and after the fields.
 */
using System;

using Dalrotia.Optimizer.Core.Services.Interface;
using Microsoft.Practices.Unity;

namespace Dalrotia.Optimizer.UI.Common
{
  public class SettingsParameterCheckboxTwoEditInfo : SettingsParameterCheckboxInfo
  {
    string _editValue1;
    string _editValue2;

    public string TitleAfter { get; set; }
    public string TitleBetween { get; set; }

    public string EditDefault1 { get; set; }
    public string EditKey1 { get; set; }

    public string EditDefault2 { get; set; }
    public string EditKey2 { get; set; }

    public SettingsParameterCheckboxTwoEditInfo(IUnityContainer container) : base(container)
    {
      Style = SettingsParameterStyle.CheckBoxEdit;
    }


    /// <summary>
    /// Returns the text when it parses as an int, otherwise null. For example, "15" passes, while
    /// "1.5" or "" gives null.
    /// </summary>
    private string ValidateValue(string value)
    {
      return !int.TryParse(value, out var _) ? null : value;
    }

    protected override void SaveSetting()
    {
      base.SaveSetting();

      // Reading EditValue1 here reloads it from storage if validation left it null, so the blank
      // check applies to the stored text.
      if (string.IsNullOrWhiteSpace(EditValue1))
      {
        ReadSetting(EditKey1, ref _editValue1, EditDefault1);
        EditValue1 = _editValue1;
      }
      else if (string.IsNullOrWhiteSpace(EditValue2))
      {
        ReadSetting();
        EditValue2 = _editValue2;
      }
      else if (SettingsService != null)
      {
        // Reached only when both values are non-blank. Each value is written as its raw text under
        // its own key.
        SettingsService.SetValue(new SettingsSetArgs
                                 {
                                   Section = (string)Section,
                                   Key = EditKey1,
                                   Value = EditValue1
                                 });
        SettingsService.SetValue(new SettingsSetArgs
                                 {
                                   Section = (string)Section,
                                   Key = EditKey2,
                                   Value = EditValue2
                                 });
      }
    }

    private void ReadSetting(string editKey, ref string editValue, string editDefault)
    {
      // Without a settings service, editValue is left untouched, so a getter that finds it null
      // returns null.
      if (SettingsService != null)
      {
        editValue = SettingsService.GetValue(new SettingsGetArgs
                                             {
                                               Section = (string)Section,
                                               Key = editKey,
                                               Default = editDefault
                                             }).Value;
      }
    }

    public string EditValue1
    {
      get
      {
        if (_editValue1 == null)
          ReadSetting(EditKey1, ref _editValue1, EditDefault1);

        return _editValue1;
      }
      set
      {
        // Nothing changed or value is null
        if (value == _editValue1 || _editValue1 == null)
          return;

        _editValue1 = ValidateValue(value);

        // Set value, save and update
        SaveSetting();
        Update("EditValue1");
      }
    }

    public string EditValue2
    {
      get
      {
        if (_editValue2 == null)
          ReadSetting(EditKey2, ref _editValue2, EditDefault2);

        return _editValue2;
      }
      set
      {
        // Nothing changed or value is null
        if (value == _editValue2 || _editValue2 == null)
          return;

        _editValue2 = ValidateValue(value);

        // Set value, save and update
        SaveSetting();
        Update("EditValue2");
      }
    }

    public string FullTitle
    {
      set
      {
        var i = value.IndexOf("[]", StringComparison.CurrentCultureIgnoreCase);
        if (i < 0)
        {
          // With no marker, TitleAfter and TitleBetween keep whatever they held before.
          Title = value;
          return;
        }

        Title = value.Remove(i).Trim();

        // The search resumes after the first marker. For example, "Use [] to [] MB" gives Title
        // "Use", TitleBetween " to " (not trimmed) and TitleAfter "MB".
        var j = value.IndexOf("[]", i + 2, StringComparison.CurrentCultureIgnoreCase);
        if (j < 0)
        {
          TitleAfter = value.Substring(i+2).Trim();
          return;
        }

        TitleBetween = value.Substring(i+2, j-i-2);
        TitleAfter = value.Substring(j+2).Trim();
      }
    }


    public override void Reload()
    {
      base.Reload();
      Update("EditValue1");
      Update("EditValue2");
    }
  }
}
