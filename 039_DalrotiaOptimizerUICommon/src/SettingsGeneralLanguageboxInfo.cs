/*
 * Shows the app language as a combo box whose value is an index into the available languages,
 * stored as a culture code. The index of the language active at construction is kept, so picking
 * another one requests an app restart and shows a notice in the newly picked language, and picking
 * it again clears the notice. SynchLanguage sets the selection from outside while a flag holds
 * back the restart request.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Resources;

using Dalrotia.Optimizer.UI.Resources.Text;
using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Unity;

namespace Dalrotia.Optimizer.UI.Common
{
  public class SettingsGeneralLanguageboxInfo : SettingsParameterComboboxInfo
  {
    private int _currentLangIndex;
    private bool _synchLanguageRequest;


    public SettingsGeneralLanguageboxInfo(IUnityContainer container) : base(container)
    {
      Items = Language.GetLanguages();
      _currentLangIndex = GetLanguageIndex(Language.GetCurrentLanguage().CultureCode);
      Default = StringToValue("en-US");
    }


    /// <summary>
    /// Case-insensitive scan of Items, which must be a List of Language. For example, with en-US
    /// and de-DE loaded, "DE-de" gives 1 and an unknown code gives -1.
    /// </summary>
    private int GetLanguageIndex(string cultureCode)
    {
      var yourLanguages = (List<Language>)Items;
      for (var i = 0; i < yourLanguages.Count; ++i)
      {
        if (yourLanguages[i].CultureCode.Equals(cultureCode, StringComparison.CurrentCultureIgnoreCase))
          return i;
      }
      return -1;
    }


    protected override string ValueToString(object value)
    {
      var yourLanguages = (List<Language>)Items;
      var valueInt = (int)value;
      // An out-of-range index, such as the -1 of an unknown language, falls back to the culture at
      // the Default index, or to "en-US" when Default is not an int.
      return valueInt >= 0 && valueInt < yourLanguages.Count
             ? yourLanguages[valueInt].CultureCode
             : Default is int ? yourLanguages[(int)Default].CultureCode : "en-US";
    }


    protected override object StringToValue(string value)
    {
      var valueInt = GetLanguageIndex(value);
      if (valueInt >= 0)
        return valueInt;

      return Default;
    }


    protected override void OnActiveItemChanged()
    {
      if (!_synchLanguageRequest)
      {
        // The comparison is with the language active when this object was built, not with the
        // previous selection, so switching away and back clears the notice.
        if (_currentLangIndex != (int)_value)
        {
          Utilities.RequestAppRestart(Container);
          Description = GetString("SettingsLanguageDescription", ValueToString(_value));
        }
        else
        {
          Description = "";
        }
      }

      Update("Description");
      Update("HasDescription");
    }


    public void SynchLanguage(string cultureCode)
    {
      _value = GetLanguageIndex(cultureCode);

      // If selected language is the same as current app culture, no description is needed
      Description = _currentLangIndex != (int)_value
                    ? GetString("SettingsLanguageDescription", cultureCode)
                    : "";

      // The flag is set only around this notification, so OnActiveItemChanged, if it runs from it,
      // neither requests a restart nor overwrites the description set above.
      _synchLanguageRequest = true;
      Update("Value");
      _synchLanguageRequest = false;
    }


    private string GetString(string locId, string cultureCode)
    {
      var resManager = new ResourceManager("Dalrotia.Optimizer.UI.Resources.Text.Localization",
                                           typeof(Localization).Assembly);
      // The lookup uses the given culture, not the current UI culture, so the notice appears in
      // the language just chosen.
      var result = resManager.GetString(locId, CultureInfo.CreateSpecificCulture(cultureCode));
      return result;
    }
  }
}
