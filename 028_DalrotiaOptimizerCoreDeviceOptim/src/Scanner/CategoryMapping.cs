/*
 * Loads category remapping rules from a definition file and rewrites the category and subcategory
 * of scanner items with them. The constructor reads the file through the loader backend into a
 * dictionary keyed by the original category and subcategory pair. MapItem then applies an exact
 * match, or failing that a rule for the whole category whose subcategory is "*".
 */
using System;
using System.Collections.Generic;
using System.IO;
using Dalrotia.Optimizer.Common.Tools;
using Dalrotia.Optimizer.Core.Services.Interface;

namespace Dalrotia.Optimizer.Core.DeviceOptimization.Scanner
{
    public class CategoryMapping
    {
        /// <summary>
        /// Stays null when the file is missing or loads as empty text, and then MapItem leaves
        /// items unchanged.
        /// </summary>
        private readonly Dictionary<Tuple<string, string>, Tuple<string, string>> _mappings;

        public CategoryMapping(string sdfFile, IDefinitionFileLoaderBackend loaderBackend)
        {
            try
            {
                if (!File.Exists(sdfFile))
                    return;
                var data = string.Empty;
                loaderBackend.Load(ref data, sdfFile, string.Empty);
                if (string.IsNullOrEmpty(data))
                    return;
                // Each line needs at least four ';'-separated fields, so "A;B;C;D" maps (A,B) to
                // (C,D); extra fields are ignored and shorter lines skipped. A repeated key makes
                // Add throw, and the catch logs it, keeping only the entries added before it.
                var entries = data.Replace("\r", "").Split('\n');
                _mappings = new Dictionary<Tuple<string, string>, Tuple<string, string>>();
                foreach (var line in entries)
                {
                    var splitted = line.Split(';');
                    if (splitted.Length >= 4)
                        _mappings.Add(new Tuple<string, string>(splitted[0], splitted[1]), new Tuple<string, string>(splitted[2], splitted[3]));
                }
            }
            catch (Exception e)
            {
                Log.Error(LogModule.Optimizer, "Error while initializing category mapping: " + e.Message);
            }
        }

        /// <summary>
        /// Changes the given item in place and returns that same instance.
        /// </summary>
        public ICleanerItem MapItem(ICleanerItem item)
        {
            try
            {
                if (_mappings == null)
                    return item;

                var originalCatg = new Tuple<string, string>(item.RuleCategory, item.RuleSubcategory);
                if (_mappings.ContainsKey(originalCatg))
                {
                    item.RuleCategory = _mappings[originalCatg].Item1;
                    item.RuleSubcategory = _mappings[originalCatg].Item2;
                }
                else if (_mappings.ContainsKey(new Tuple<string, string>(item.RuleCategory, "*")))
                    item.RuleCategory = _mappings[new Tuple<string, string>(item.RuleCategory, "*")].Item1;
            }
            catch (Exception e)
            {
                Log.Error(LogModule.Optimizer, String.Format("{0} Error while mapping scanner category: {1} - {2}", e.Message, item.RuleCategory, item.RuleSubcategory));
            }
            return item;
        }
    }
}
