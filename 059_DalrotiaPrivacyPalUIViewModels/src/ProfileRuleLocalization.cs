/*
 * Maps tuning, category, subcategory and common option ids to display text from a culture-specific
 * JSON resource, loaded into one static LocObject on the first lookup. Each lookup retries the
 * load while the table is still null. When the table or the key is missing, a lookup returns the
 * id itself with an empty description. The common option table also supplies the sort positions
 * used to order questionnaire items.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows.Resources;
using Dalrotia.PrivacyPal.Core;
using Dalrotia.Optimizer.Common.Tools;
using Dalrotia.PrivacyPal.Core.Host;
using Newtonsoft.Json;

namespace Dalrotia.PrivacyPal.UI.ViewModels
{
    public static class ProfileRuleLocalization
    {
        /// <summary>
        /// {0} receives a dot plus the culture name, so "en-US" gives Tuning.en-US.json; removing
        /// that part gives the default Tuning.json.
        /// </summary>
        const string ItemsSource = "pack://application:,,,/Dalrotia.PrivacyPal.UI.Resources;component/TuningLoc/Tuning{0}.json";
        /// <summary>
        /// Null until a load succeeds; a failed load leaves it null, so the next lookup tries
        /// again.
        /// </summary>
        private static LocObject _locItems;

        /// <summary>
        /// Shape of the JSON resource: four string-to-string tables, deserialized by property name.
        /// </summary>
        class LocObject
        {
            public Dictionary<string, string> Categories { get; set; }
            public Dictionary<string, string> Subcategories { get; set; }
            public Dictionary<string, string> CommonOptions { get; set; }
            public Dictionary<string, string> Tuning { get; set; }
        }
        static void LoadItems()
        {
            try
            {
                var culture = "." + CultureInfo.CurrentCulture.Name;
                var source = string.Format(ItemsSource, culture);
                StreamResourceInfo streamInfo = null;
                try
                {
                    streamInfo = System.Windows.Application.GetResourceStream(new Uri(source));
                }
                catch (Exception)//if cannot find a specific culture resource, fallback to default
                {
                    // Any failure opening the culture file falls back to the name with the culture
                    // part stripped; a failure there reaches the outer catch.
                    streamInfo = System.Windows.Application.GetResourceStream(new Uri(source.Replace(culture, "")));
                }
                var reader = new StreamReader(streamInfo.Stream);
                _locItems = JsonConvert.DeserializeObject<LocObject>(reader.ReadToEnd());
            }
            catch (Exception ex)
            {
                // Errors are only logged, so callers then get the id fallbacks.
                Log.Error(LogModule.MSG_CODE_CONTROLLER_FLOW, String.Format("Failed to load descriptions for privacy profile rules, error = {0}", ex.Message));
            }
        }
        public static Tuple<string, string> TuningFromId(string locId)
        {
            if (_locItems == null)
            {
                LoadItems();
            }
            if (_locItems != null)
            {
                // Tuning keys carry prefixes: id X reads its title from Title_X and its
                // description from Descr_X, and each falls back separately.
                return Tuple.Create(
                    _locItems.Tuning.ContainsKey("Title_" + locId) ? _locItems.Tuning["Title_" + locId] : locId,
                    _locItems.Tuning.ContainsKey("Descr_" + locId) ? _locItems.Tuning["Descr_" + locId] : string.Empty);
            }
            return Tuple.Create(locId, String.Empty);
        }

        public static Tuple<string, string> CategoryFromId(string locId)
        {
            if (_locItems == null)
            {
                LoadItems();
            }
            if (_locItems != null)
            {
                // Categories and subcategories have no description, so Item2 is empty on both
                // paths.
                return _locItems.Categories.ContainsKey(locId) ?
                    Tuple.Create(_locItems.Categories[locId], "")
                    : Tuple.Create(locId, String.Empty);
            }
            return Tuple.Create(locId, String.Empty);
        }

        public static Tuple<string, string> SubCategoryFromId(string locId)
        {
            if (_locItems == null)
            {
                LoadItems();
            }
            if (_locItems != null)
            {
                return _locItems.Subcategories.ContainsKey(locId) ?
                    Tuple.Create(_locItems.Subcategories[locId], "")
                    : Tuple.Create(locId, String.Empty);
            }
            return Tuple.Create(locId, String.Empty);
        }

        public static Tuple<string, string> CommonOptionFromId(string locId)
        {
            if (_locItems == null)
            {
                LoadItems();
            }
            if (_locItems != null)
            {
                // The description is stored in the same table under the id plus "_D", so each
                // caption key is paired with a description key.
                return _locItems.CommonOptions.ContainsKey(locId) ?
                        Tuple.Create(_locItems.CommonOptions[locId], _locItems.CommonOptions[locId + "_D"])
                        : Tuple.Create(locId, String.Empty);
            }
            return Tuple.Create(locId, String.Empty);
        }

        public static int CommonOptionIndexFromId(string locId)
        {
            if (_locItems == null)
            {
                LoadItems();
            }
            if (_locItems != null)
            {
                // The index is the key's position in the table's key order, with description keys
                // counted too. Keys [A, A_D, B, B_D] give A 0 and B 2, so the value serves only
                // for relative ordering.
                return _locItems.CommonOptions.ContainsKey(locId) ?
                    _locItems.CommonOptions.Keys.ToList().IndexOf(locId)
                    : -1;
            }
            return -1;
        }
    }
}
