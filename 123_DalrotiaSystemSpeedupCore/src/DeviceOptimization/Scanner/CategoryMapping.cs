/*
 * Rewrites the rule category and subcategory of cleaner items using a table read from a definition
 * file. The constructor loads rows of the form "category;subcategory;newCategory;newSubcategory"
 * into a dictionary keyed by the first two fields. MapItem first looks for the exact pair, then
 * for the category with "*" as subcategory. If the file is missing or empty, or loading fails
 * before the table exists, items pass through unchanged.
 */
using Dalrotia.Optimizer.Common.Tools;
using Dalrotia.SystemSpeedup.Core.Services.Interface;
using System;
using System.Collections.Generic;
using System.IO;

namespace Dalrotia.SystemSpeedup.Core.DeviceOptimization.Scanner
{
    public class CategoryMapping
    {
        /// <summary>
        /// Stays null when nothing was loaded; MapItem checks for that before any lookup. Tuple
        /// keys compare by value, so a new Tuple built from an item's strings finds an existing
        /// key.
        /// </summary>
        private readonly Dictionary<Tuple<string, string>, Tuple<string, string>> _mappings;
        public CategoryMapping(string sdfFile, IDefinitionFileLoaderBackend loaderBackend)
        {
            try
            {
                if (!File.Exists(sdfFile))
                {
                    return;
                }

                string sdfContent = string.Empty;
                loaderBackend.Load(ref sdfContent, sdfFile, string.Empty);

                if (string.IsNullOrEmpty(sdfContent))
                {
                    return;
                }

                string[] rows = sdfContent.Replace("\r", "").Split('\n');
                _mappings = new Dictionary<Tuple<string, string>, Tuple<string, string>>();
                foreach (string row in rows)
                {
                    // Rows beginning with ";;;;" are skipped, as are rows with fewer than four
                    // fields; fields after the fourth are ignored.
                    if (!row.StartsWith(";;;;"))
                    {
                        string[] items = row.Split(';');
                        if (items.Length >= 4)
                        {
                            // A duplicate key makes Add throw; the catch logs it and loading
                            // stops, leaving only the rows added before it.
                            _mappings.Add(new Tuple<string, string>(items[0], items[1]),
                                new Tuple<string, string>(items[2], items[3]));
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Error(LogModule.GeneralCommon, "Error while initializing category mapping: " + ex.Message);
            }
        }

        /// <summary>
        /// Changes the passed item in place and returns the same object. With rows "A;B;C;D" and
        /// "A;*;E;F", an item (A,B) becomes (C,D), while (A,X) becomes (E,X), keeping its
        /// subcategory.
        /// </summary>
        public ICleanerItem MapItem(ICleanerItem item)
        {
            try
            {
                if (_mappings == null)
                {
                    return item;
                }

                var search = new Tuple<string, string>(item.RuleCategory, item.RuleSubcategory);
                if (_mappings.ContainsKey(search))
                {
                    item.RuleCategory = _mappings[search].Item1;
                    item.RuleSubcategory = _mappings[search].Item2;
                }
                else if (_mappings.ContainsKey(new Tuple<string, string>(item.RuleCategory, "*")))
                {
                    item.RuleCategory = _mappings[new Tuple<string, string>(item.RuleCategory, "*")].Item1;
                }
            }
            catch (Exception ex)
            {
                Log.Error(LogModule.GeneralCommon,
                    $"{ex.Message} Error while mapping scanner category: {item.RuleCategory} - {item.RuleSubcategory}");
            }

            return item;
        }
    }
}
