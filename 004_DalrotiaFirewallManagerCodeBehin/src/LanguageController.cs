using System;
using System.Collections.Generic;
using System.Web.Script.Serialization;
using Dalrotia.FirewallManager.Core.DataTypes.Entities;
using Dalrotia.FirewallManager.Core.FirewallProduct;
using NLog;

namespace Dalrotia.FirewallManager.CodeBehind
{
    /// <summary>
    /// LanguageController.cs
    /// </summary>
    public class LanguageController
    {
        /// The logger instance, used in this class.
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Initializes a new instance of the <see cref="LanguageController"/> class.
        /// </summary>
        /// <param name="serializer">JavaScriptSerializer object</param>
        public LanguageController(JavaScriptSerializer serializer)
        {
            ScriptSerializer = serializer;
        }

        /// <summary>
        /// Gets DefaultGlobalLanguageTable.
        /// </summary>
        public static StringTableData DefaultGlobalTable { get; private set; }

        /// <summary>
        /// Gets CurrentGlobalLanguageTable.
        /// </summary>
        public static StringTableData CurrentGlobalTable { get; private set; }

        /// <summary>
        /// Gets CurrentLanguage.
        /// </summary>
        protected static string CurrentLanguage { get; set; }

        /// <summary>
        /// Gets ScriptSerializer.
        /// </summary>
        private JavaScriptSerializer ScriptSerializer { get; set; }

        /// <summary>
        /// Sets language based on the string it receives.
        /// </summary>
        /// <param name="lng">lng parameter string containing that language.</param>
        /// <returns>
        /// The System.String.
        /// </returns>
        public string ChangeLanguageSetting(string lng)
        {
            // Any language HelperLanguage does not support falls back to
            // HelperLanguage.DefaultLanguage, so the value applied, saved and returned can differ
            // from the requested one.
            CurrentLanguage = HelperLanguage.LanguageIsSupported(lng) ? lng : HelperLanguage.DefaultLanguage;
            SetCurrentGlobalLanguageTable(CurrentLanguage);
            // The table is loaded before the choice is saved, so if loading throws (for example on
            // JSON that does not deserialize), the culture setting is not persisted.
            ProductSettings.Instance.SaveCultureSetting(CurrentLanguage);
            return CurrentLanguage;
        }

        /// <summary>
        /// Return the list of languages supported by GUI.
        /// </summary>
        /// <returns>
        /// The JSON string containing the supported languages, with the current one marked.
        /// </returns>
        public string GetListOfSupportedLanguages()
        {
            foreach (Languages lng in HelperLanguage.ListofLanguages)
            {
                // The flags live on the shared HelperLanguage.ListofLanguages entries, so each
                // call rewrites them for every caller; exactly one entry is marked only when
                // CurrentLanguage matches one CultureName.
                lng.IsCurrent = lng.CultureName == CurrentLanguage;
            }

            // While CurrentLanguage is unset, no entry matches and every IsCurrent is false.
            return ScriptSerializer.Serialize(HelperLanguage.ListofLanguages);
        }

        /// <summary>
        /// Returns the internationalization strings, as the default language (en_US)
        /// </summary>
        /// <param name="pageid">(would be the id of the web page generating it), "global"</param>
        /// <returns>
        /// The System.String JSON string containing the langauge group specified
        /// </returns>
        public string GetDefaultStringTable(string pageid = "global")
        {
            // "default" is used as the folder name, giving a resource path such as
            // Lng\default\global.json.
            return GetStringTable("default", pageid);
        }

        /// <summary>
        /// Returns the internationalization strings of an specified language/page
        /// </summary>
        /// <param name="lng">The language which we want to return i.e: en_US </param>
        /// <param name="pageid">(would be the id of the web page generating it), "global"</param>
        /// <returns>
        /// The System.String JSON string containing the langauge group specified
        /// </returns>
        public string GetStringTable(string lng, string pageid = "global")
        {
            // An empty string, never null, is returned when the table is missing, blank or fails
            // to load or merge; any exception is logged rather than thrown.
            string ret = string.Empty;

            try
            {
                var jsonAsText = GetCoreStringTableAsJson(lng, pageid);
                if (!string.IsNullOrWhiteSpace(jsonAsText))
                {
                    var strTable = ScriptSerializer.Deserialize<StringTableData>(jsonAsText);
                    // Help entries are appended after the page entries, so a page id that repeats
                    // an onScreenHelp id stays in the table twice.
                    MergeHelpStringTable(strTable, lng);

                    ret = ScriptSerializer.Serialize(strTable);
                }
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
            }

            return ret;
        }

        /// <summary>
        /// The get string table as JSON
        /// </summary>
        /// <param name="lng">
        /// The Language string.
        /// </param>
        /// <param name="category">
        /// The parameter category. (Language category. For example "global").
        /// </param>
        /// <returns>
        /// The the string.
        /// </returns>
        public string GetCoreStringTableAsJson(string lng, string category = "global")
        {
            try
            {
                // Hyphens become underscores so "en-US" and "en_US" resolve to the same folder:
                // "en-US" with category "global" gives Lng\en_US\global.json. A null lng throws
                // here and is logged, giving an empty string.
                return HelperLanguage.GetFileContentFromResource(string.Format(@"Lng\{0}\{1}.json", lng.Replace("-", "_"), category), true);
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
            }

            return string.Empty;
        }

        /// <summary>
        ///  The get string help table as JSON.
        /// </summary>
        /// <param name="lng">
        /// The parameter lng. The language (en_US).
        /// </param>
        /// <returns>
        /// The the string.
        /// </returns>
        public string GetHelpStringTableAsJson(string lng)
        {
            try
            {
                // Same path rule as the core table, so "de-DE" gives Help\de_DE\help.json.
                return
                    HelperLanguage.GetFileContentFromResource(string.Format(@"Help\{0}\help.json", lng.Replace("-", "_")), true);
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
            }

            return string.Empty;
        }

        /// <summary>
        /// The merge help string table.
        /// </summary>
        /// <param name="source">
        /// The parameter source. Help data based on collection of stringTableItems.
        /// </param>
        /// <param name="lng">
        /// The parameter lng. The language.
        /// </param>
        /// <returns>
        /// The True if success to load data, otherwise false.
        /// </returns>
        internal bool MergeHelpStringTable(StringTableData source, string lng)
        {
            var jsonAsText = GetHelpStringTableAsJson(lng);
            if (!string.IsNullOrWhiteSpace(jsonAsText))
            {
                var strTable = ScriptSerializer.Deserialize<StringHelpTableData>(jsonAsText);
                // A help file that deserializes to null leaves source untouched and reports false.
                if (strTable != null)
                {
                    // Each help item yields two string entries; an item with Id "vpn" gives
                    // "onScreenHelp.vpn.title" and "onScreenHelp.vpn.description".
                    var list = new List<StringTableData.StringTableItem>();
                    foreach (var item in strTable.StringTable)
                    {
                        list.Add(
                            new StringTableData.StringTableItem
                                {
                                    Id = string.Format("onScreenHelp.{0}.title", item.Id),
                                    Value = item.Title
                                });
                        list.Add(
                            new StringTableData.StringTableItem
                                {
                                    Id = string.Format("onScreenHelp.{0}.description", item.Id),
                                    Value = item.Description
                                });
                    }

                    // Entries are collected first and added in one call, so source.StringTable
                    // must already be non-null or this throws.
                    source.StringTable.AddRange(list);

                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Set current global language table.
        /// </summary>
        /// <param name="lng">String (Selected language)</param>
        protected void SetCurrentGlobalLanguageTable(string lng = "default")
        {
            string jsonAsText;
            // "default" fills DefaultGlobalTable; any other value fills CurrentGlobalTable,
            // leaving the other table as it was.
            if (lng == "default")
            {
                jsonAsText = GetCoreStringTableAsJson(lng);
                // If the resource read fails, an empty string is passed to Deserialize, and
                // whatever that yields replaces the stored table without a check.
                DefaultGlobalTable = ScriptSerializer.Deserialize<StringTableData>(jsonAsText);
            }
            else
            {
                jsonAsText = GetCoreStringTableAsJson(lng);
                CurrentGlobalTable = ScriptSerializer.Deserialize<StringTableData>(jsonAsText);
            }
        }
    }
}
