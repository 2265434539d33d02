/*
 * Describes the UI languages on offer and picks one, either from the current thread's UI culture
 * or from a registry setting. Both lookups go through GetLanguage, which scans a freshly built
 * Languages list by culture code and falls back to its first entry, English, when nothing matches.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Windows.Automation.Peers;
using Microsoft.Win32;

namespace Dalrotia.Optimizer.UI.Common
{
    /// <summary>
    /// Every read of Languages builds new instances, so separate calls never return the same
    /// objects; the shared Count restarts from zero on each read.
    /// </summary>
    public class Language
    {
        public static int Count { get; set; }

        public Language(string name, string cultureCode, string oldLanguageName)
        {
            Name = name;
            CultureCode = cultureCode;
            // Takes the first two characters upper-cased, so "de-DE" gives "DE"; a null code, or
            // one shorter than two characters, throws.
            ShortCultureCode = cultureCode.Substring(0, 2).ToUpper();
            OldLanguageName = oldLanguageName;

            // Index is read from Count before the increment, so in the list Languages builds,
            // English gets 0 and German 1, matching their positions.
            this.Index = Count;
            Count++;
        }
        private static Language GetLanguage(string cultureCode)
        {
            foreach (var item in Languages)
            {
                // The comparison ignores case, so a stored value such as "de-de" still matches
                // "de-DE".
                if (String.Equals(item.CultureCode, cultureCode, StringComparison.OrdinalIgnoreCase))
                {
                    return item;
                }
            }
            // A null or unknown code matches no entry and lands here, yielding English.
            return Languages[0];
        }

        public string OldLanguageName { get; set; }

        public int Index { get; set; }
        public string Name { get; set; }
        public string CultureCode { get; set; }
        public string ShortCultureCode { get; set; }

        public override string ToString()
        {
            return Name;
        }

        public static Language GetCurrentLanguage()
        {

            // Only an exact tag matches, so "de-DE" finds German while "de-AT" or a neutral "de"
            // yields English.
            return GetLanguage(Thread.CurrentThread.CurrentUICulture.IetfLanguageTag);
        }

        public static Language GetSelectedLanguage()
        {
            Language result = Languages[0];
            // Reads UILanguage under HKLM; a missing key or a missing value keeps the English
            // default set above.
            RegistryKey key = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Dalrotia\Optimizer\General");
            if (key != null)
            {
                object val = key.GetValue("UILanguage");
                if (val != null)
                {
                    result = Language.GetLanguage(val.ToString());
                }
                key.Close();
            }
            return result;
        }

        static List<Language> Languages
        {
            get
            {
                Count = 0;
                return new List<Language> { new Language(Dalrotia.Optimizer.UI.Resources.Text.Localization.Native_English, "en-US", "english"),
                    new Language(Dalrotia.Optimizer.UI.Resources.Text.Localization.Native_German, "de-DE", "german")};
            }
        }

        public static List<Language> GetLanguages()
        {
            return Languages;
        }
    }
}
