/*
 * Offers a language choice as a combobox. The selected value is an index into the list from
 * Language.GetLanguages, while the stored setting is that language's culture code. Any change
 * through ChangeActiveItem opens the restart dialog.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using Microsoft.Practices.Unity;

namespace Dalrotia.GameBooster.UI.Common
{
    public class SettingsGeneralLanguageboxInfo : SettingsParameterComboboxInfo
    {
        public SettingsGeneralLanguageboxInfo(IUnityContainer container)
            : base(container)
        {
            // Items must be filled before StringToValue runs, because the lookup casts Items to
            // the language collection. If "en-US" is absent, Default keeps its earlier value.
            Items = Language.GetLanguages();
            Default = StringToValue("en-US");
        }

        /// <summary>
        /// Matches culture codes case-insensitively, for example "EN-us" matches "en-US". It
        /// returns -1 when nothing matches.
        /// </summary>
        int GetLanguageIndex(string cultureCode)
        {
            var items = (ObservableCollection<Language>)Items;
            for (int i = 0; i < items.Count; i++)
            {
                if (items[i].CultureCode.Equals(cultureCode, StringComparison.CurrentCultureIgnoreCase))
                {
                    return i;
                }
            }
            return -1;
        }
        /// <summary>
        /// An index outside the list falls back to the default language's code, or to "en-US" if
        /// Default is not an index. For example, index 7 in a five-item list yields the default
        /// code.
        /// </summary>
        protected override string ValueToString(object value)
        {
            var items = (ObservableCollection<Language>)Items;
            var index = (int)value;
            if (index >= 0 && index < items.Count)
            {
                return items[index].CultureCode;
            }
            return Default is int ? items[(int)Default].CultureCode : "en-US";
        }

        /// <summary>
        /// An unknown code such as "xx-XX" maps to Default rather than -1.
        /// </summary>
        protected override object StringToValue(string value)
        {
            var langIndex = GetLanguageIndex(value);
            if (langIndex >= 0)
            {
                return langIndex;
            }
            return Default;
        }

        /// <summary>
        /// Resolves the restart view model by name and opens the "RestartDialog" popup with it.
        /// </summary>
        protected override void OnActiveItemChanged()
        {
            var ViewModel = Container.Resolve<object>("RestartDialogViewModel");
            Container.Resolve<IDialogService>().ShowDialog(this, ViewModel, "RestartDialog");
        }
    }
}
