/*
 * Records which cleaner categories and single result items are unchecked, and pushes item state
 * into the scan results table. Init must run first, since every instance method uses the content
 * type and both table names it sets. Category choices are rows in CleanerUnchecked keyed by
 * category plus subcategory, while an item is unchecked when its key has a row in the per-type
 * unchecked table. Apply seeds rule rows and then clears UserChecked on matching results, and
 * IsCategoryChecked reads category rows back, preferring a user row over a rule row.
 */
using System.Collections.Generic;
using System.Linq;
using Dalrotia.SystemSpeedup.Core.Host.Database;
using Dalrotia.SystemSpeedup.Core.Services.Interface;
using Dalrotia.SystemSpeedup.Infrastructure.Database;

namespace Dalrotia.SystemSpeedup.Core.Host.Services.Utilities
{
    /// <summary>
    /// Tracks which cleaner categories and items are unchecked. Category state lives in the shared
    /// CleanerUnchecked table, tagged by content type and by source (user or rule).
    /// </summary>
    public class CleanerCheckedStore
    {
        /// <summary>
        /// SourceUser marks rows written by the Set methods; SourceRule marks rows seeded by
        /// CreateCategoryDefaults and removed by Reset.
        /// </summary>
        public static string SourceUser = "0";
        public static string SourceRule = "1";

        private string _itemContent;
        private string _scanResultsTableName;
        private string _uncheckedTableName;
        private IDatabaseService _databaseService;
        private ILicenseServiceHost _licenseService;

        public void Init(CleanerItemContent itemContent, IDatabaseService databaseService, ILicenseServiceHost licenseService)
        {
            // The numeric enum value is stored in the ContentType column; the table names come from the value too
            // (the enum's aliases, FileItem = File, share it, so its name is not the table's).
            _itemContent = ((int)itemContent).ToString(); // make sure it is string
            _scanResultsTableName = Core.Host.Database.TableHelper.ScanResultsTable[itemContent];
            // Item keys live in a sibling table, e.g. results table Foo gives FooUnchecked.
            _uncheckedTableName = _scanResultsTableName + "Unchecked";
            _databaseService = databaseService;
            _licenseService = licenseService;
        }

        /// <summary>
        /// Adds an unchecked, rule-sourced row for each distinct category/subcategory pair whose
        /// RuleChecked is 0, skipping keys already present, so existing user rows are not
        /// overwritten here; without the CleanerExpertMode feature it writes nothing.
        /// </summary>
        private void CreateCategoryDefaults()
        {
            if (!ServiceHelper.IsFeatureEnabled(LicenseFeature.CleanerExpertMode, _licenseService))
            {
                return;
            }

            // reset to default all the rule entries, from an empty CleanerUnchecked
            var ruleEntries = _databaseService.SelectDistinct(_scanResultsTableName, "RuleCategory,RuleSubCategory", new Dictionary<string, string> { { "RuleChecked", "0" } });
            // All CleanerUnchecked rows are read with no ContentType filter, so a key stored for
            // another content type also counts as existing.
            var currentCategories = _databaseService.Select("CleanerUnchecked", new Dictionary<string, string>());

            var existedCategories = new List<string>();
            foreach (var exitsEntry in currentCategories)
            {
                existedCategories.Add(exitsEntry[CleanerUncheckedTableColumn.EntryKey.ToString()]);
            }

            if (ruleEntries.Any())
            {
                // The key is category text directly followed by subcategory text, e.g. "Browser"
                // and "Cache" give "BrowserCache"; SetAllCategories builds keys the same way, so
                // both address the same row.
                var updateData = ruleEntries.Select(entry => new Dictionary<string, string>
                {
                    { CleanerUncheckedTableColumn.ContentType.ToString(), _itemContent.ToString() },
                    { CleanerUncheckedTableColumn.EntryKey.ToString(), entry["RuleCategory"] + entry["RuleSubcategory"] },
                    { CleanerUncheckedTableColumn.Source.ToString(), SourceRule },
                    { CleanerUncheckedTableColumn.Checked.ToString(), "0" }
                }).Where(item => !existedCategories.Contains(item[CleanerUncheckedTableColumn.EntryKey.ToString()])).ToList();

                var condition = updateData.Select(entry => new Dictionary<string, string> { { CleanerUncheckedTableColumn.EntryKey.ToString(), entry["EntryKey"] } }).ToList();
                _databaseService.BulkUpdateInsert("CleanerUnchecked", updateData, condition);
            }
        }

        /// <summary>
        /// Sets UserChecked to 0 on each scan result whose EntryKey has a row in the per-type
        /// unchecked table, one update per result Id; results already at 0 are not selected, so
        /// repeat calls add no writes.
        /// </summary>
        private void UpdateScanResults()
        {
            // handle the default available options
            var data = _databaseService.SelectInnerJoin(_scanResultsTableName, _uncheckedTableName,
                new Dictionary<string, string> { { $"{_uncheckedTableName}.EntryKey", $"{_scanResultsTableName}.EntryKey" } },
                new Dictionary<string, string> { { $"{_scanResultsTableName}.UserChecked", "1" } });
            if (data.Any())
            {
                var dataValues = new List<Dictionary<string, string>>();
                var dataConditions = new List<Dictionary<string, string>>();
                foreach (var item in data)
                {
                    dataValues.Add(new Dictionary<string, string> { { "UserChecked", "0" } });
                    dataConditions.Add(new Dictionary<string, string> { { "Id", item["Id"] } });
                }

                _databaseService.BulkUpdate(_scanResultsTableName, dataValues, dataConditions);
            }
        }

        /// <summary>
        /// The condition has no ContentType, so rule rows of every content type are removed; user
        /// rows stay.
        /// </summary>
        public void Reset()
        {
            _databaseService.Delete("CleanerUnchecked", new Dictionary<string, string> { { CleanerUncheckedTableColumn.Source.ToString(), SourceRule } });
        }

        /// <summary>
        /// The second step reads only the per-type item table, not the category rows the first step
        /// writes.
        /// </summary>
        public void Apply()
        {
            CreateCategoryDefaults();
            UpdateScanResults();
        }

        /// <summary>
        /// Upserts one user-sourced row, matching on EntryKey alone, unlike SetAllCategories, which
        /// also matches Source.
        /// </summary>
        public void SetCategory(string entryKey, bool isChecked)
        {
            var conditions = new List<Dictionary<string, string>> { new Dictionary<string, string> { { CleanerUncheckedTableColumn.EntryKey.ToString(), entryKey } } };

            var values = new List<Dictionary<string, string>>
            {
                new Dictionary<string, string>
                {
                    {CleanerUncheckedTableColumn.ContentType.ToString(), _itemContent},
                    {CleanerUncheckedTableColumn.EntryKey.ToString(), entryKey},
                    {CleanerUncheckedTableColumn.Source.ToString(), SourceUser},
                    {CleanerUncheckedTableColumn.Checked.ToString(), isChecked.FromBool()}
                }
            };

            _databaseService.BulkUpdateInsert("CleanerUnchecked", values, conditions);
        }

        /// <summary>
        /// Writes a user-sourced row for every category the results cache returns, optionally
        /// filtered by where; because the match includes Source, a rule row with the same key can
        /// remain beside it, and IsCategoryChecked then prefers the user row.
        /// </summary>
        public void SetAllCategories(bool isChecked, Dictionary<string, string> where = null)
        {
            var values = new List<Dictionary<string, string>>();
            var conditions = new List<Dictionary<string, string>>();

            var entries = ResultItemsCache.GetAllCategories(_databaseService, where);
            foreach (var e in entries)
            {
                var entry = ResultItemsCache.ValidateEntry(_databaseService, e);
                var entryKey = entry["RuleCategory"] + entry["RuleSubcategory"];
                values.Add(new Dictionary<string, string>
                {
                    { CleanerUncheckedTableColumn.ContentType.ToString(), _itemContent },
                    { CleanerUncheckedTableColumn.EntryKey.ToString(), entryKey },
                    { CleanerUncheckedTableColumn.Source.ToString(), SourceUser },
                    { CleanerUncheckedTableColumn.Checked.ToString(), isChecked.FromBool() }
                });

                conditions.Add(new Dictionary<string, string>
                {
                    { CleanerUncheckedTableColumn.EntryKey.ToString(), entryKey },
                    { CleanerUncheckedTableColumn.Source.ToString(), SourceUser }
                });
            }

            _databaseService.BulkUpdateInsert("CleanerUnchecked", values, conditions);
        }

        /// <summary>
        /// true deletes only this content type's rule rows, false deletes all its rows; the
        /// defaults are then reseeded, which writes nothing when CleanerExpertMode is off.
        /// </summary>
        public void SetDefaultCategories(bool keepUserChoice)
        {
            if (keepUserChoice)
            {
                _databaseService.Delete("CleanerUnchecked", new Dictionary<string, string> { { CleanerUncheckedTableColumn.ContentType.ToString(), _itemContent }, { CleanerUncheckedTableColumn.Source.ToString(), SourceRule } });
            }
            else
            {
                _databaseService.Delete("CleanerUnchecked", new Dictionary<string, string> { { CleanerUncheckedTableColumn.ContentType.ToString(), _itemContent } });
            }

            CreateCategoryDefaults();
        }

        /// <summary>
        /// Item state is presence-based: checking deletes the key's row, unchecking inserts it, and
        /// the key is stored lowercased.
        /// </summary>
        public void SetItem(string entryKey, bool isChecked)
        {
            var newEntry = new DatabaseBackendExecuteResultItem();
            newEntry.Add(CleanerUncheckedTableColumn.EntryKey.ToString(), entryKey.ToLower());
            var entry = newEntry;
            if (isChecked)
            {
                _databaseService.Delete(_uncheckedTableName, entry);
            }
            else
            {
                _databaseService.Insert(_uncheckedTableName, entry);
            }
        }

        public void SetAllItems(DatabaseBackendExecuteResults items, bool isChecked)
        {
            // Each item's EntryKey serves as both the delete condition and the inserted row;
            // unlike SetItem, keys are not lowercased.
            var conditions = items.Select(item => new Dictionary<string, string> { { CleanerUncheckedTableColumn.EntryKey.ToString(), item["EntryKey"] } }).ToList();

            if (isChecked)
            {
                _databaseService.BulkDelete(_uncheckedTableName, conditions);
            }
            else
            {
                _databaseService.BulkInsert(_uncheckedTableName, conditions);
            }
        }

        public void Clear()
        {
            _databaseService.Clear(_uncheckedTableName);
        }

        public static bool IsCategoryChecked(string entry, IDatabaseService dbService)
        {
            var data = dbService.Select("CleanerUnchecked", new Dictionary<string, string> { { CleanerUncheckedTableColumn.EntryKey.ToString(), entry } });

            if (data.Any())
            {
                // The first row sets the start value and each user-sourced row then overrides it,
                // the last one winning; e.g. rows [rule Checked 0, user Checked 1] give true.
                var overallChecked = data.First()[CleanerUncheckedTableColumn.Checked.ToString()].ToBool();
                foreach (var item in data.Where(item => item[CleanerUncheckedTableColumn.Source.ToString()].Equals(SourceUser)))
                {
                    overallChecked = item[CleanerUncheckedTableColumn.Checked.ToString()].ToBool();
                }

                return overallChecked;
            }

            // A key with no row, from any source, counts as checked.
            return true;
        }
    }
}
