// The UI languages the language box lists (missing from GameBooster; Optimizer's 039 has its own two-language copy).
using System.Collections.ObjectModel;
using Dalrotia.GameBooster.UI.Resources.Text;

namespace Dalrotia.GameBooster.UI.Common
{
    public class Language
    {
        public Language(string name, string cultureCode)
        {
            Name = name;
            CultureCode = cultureCode;
        }

        public string Name { get; set; }
        public string CultureCode { get; set; }

        public override string ToString() => Name;

        /// <summary>Builds the list on each call; the names come from the localized texts.</summary>
        public static ObservableCollection<Language> GetLanguages() => new ObservableCollection<Language>
        {
            new Language(Localization.Native_English, "en-US"), new Language(Localization.Native_German, "de-DE"),
            new Language(Localization.Native_French, "fr-FR"), new Language(Localization.Native_Italian, "it-IT"),
            new Language(Localization.Native_Spanish, "es-ES"), new Language(Localization.Native_Dutch, "nl-NL"),
            new Language(Localization.Native_Portuguese, "pt-BR"), new Language(Localization.Native_Russian, "ru-RU"),
            new Language(Localization.Native_Turkish, "tr-TR"), new Language(Localization.Native_Japanese, "ja-JP"),
            new Language(Localization.Native_Simplified_Chinese, "zh-CN"), new Language(Localization.Native_Traditional_Chinese, "zh-TW")
        };
    }
}
