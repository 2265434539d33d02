/*
 * Keeps cleaner check choices in two places: category rows in the shared CleanerUnchecked table,
 * tagged by content type and by a source of user or rule, and item rows in a per-content unchecked
 * table of entry keys. Init must run first, since it sets the table names, the content type value
 * and the services every other instance member uses. Apply writes rule defaults for unchecked
 * categories and then clears UserChecked on scan results whose keys sit in the unchecked table.
 * IsCategoryChecked reads the category rows back and lets a user row override a rule row.
 */
#region

using System.Collections.Generic;
using System.Linq;
using Dalrotia.Optimizer.Core.Common.Library;
using Dalrotia.Optimizer.Core.Database;
using Dalrotia.Optimizer.Core.Host.Database;
using Dalrotia.Optimizer.Core.Host.Database.Scan.MetaData;
using Dalrotia.Optimizer.Core.Host.Services;
using Dalrotia.Optimizer.Core.Services.Interface;
using Dalrotia.Optimizer.Infrastructure.Database;

#endregion

namespace Dalrotia.Optimizer.Core.Host.Services.Utilities
{

    public class CleanerCheckedStore
    {
        #region Public Methods

        #region Init, unload

        private string _itemContent;
        private string _scanResultsTableName;
        private string _uncheckedTableName;

        /// <summary>
        /// Values written to the Source column: SourceUser marks a user's choice, SourceRule a
        /// default derived from scan rules.
        /// </summary>
        public static string SourceUser = "0";

        public static string SourceRule = "1";

        private IDatabaseService _databaseService;
        private ILicenseServiceHost _licenseService;

        /// <summary>
        /// Initializes resources
        /// </summary>
        /// <param name="itemContent">
        /// Type of item
        /// </param>
        public void Init(CleanerItemContent itemContent, IDatabaseService databaseService, ILicenseServiceHost licenseService)
        {
            // ContentType is stored as the enum's numeric value, while the table names use the enum's
            // name.
            _itemContent = ((int)itemContent).ToString();
            // For a content value named Foo this gives the tables CleanerFooItems and
            // CleanerFooItemsUnchecked.
            _scanResultsTableName = string.Format("Cleaner{0}Items", itemContent);
            _uncheckedTableName = string.Format("Cleaner{0}ItemsUnchecked", itemContent);
            _databaseService = databaseService;
            _licenseService = licenseService;
        }

        private void CreateCategoryDefaults()
        {
            // Without the CleanCategoryGreyOut license feature no rule defaults are written.
            if (!ServiceHelper.IsFeatureEnabled(LicenseFeature.CleanCategoryGreyOut, _licenseService))
            {
                return;
            }

            // Only categories holding at least one scan result with RuleChecked "0" get a rule
            // row.
            var categories = _databaseService.SelectDistinct(_scanResultsTableName, "RuleCategory,RuleSubCategory",
                new Dictionary<string, string> { { "RuleChecked", "0" } });

            if (categories.Any())
            {
                // EntryKey joins category and subcategory with no separator, so category "A" and
                // subcategory "B" give "AB".
                var categoryCollection = categories.Select(entry => new Dictionary<string, string>
                {
                    { CleanerUncheckedTableColumn.ContentType.ToString(), _itemContent.ToString() },
                    { CleanerUncheckedTableColumn.EntryKey.ToString(), entry["RuleCategory"] + entry["RuleSubcategory"] },
                    { CleanerUncheckedTableColumn.Source.ToString(), CleanerCheckedStore.SourceRule },
                    // default item value is 0 so we set it to that
                    { CleanerUncheckedTableColumn.Checked.ToString(), "0"}
                }).ToList();

                // The upsert matches on EntryKey and Source, so a rule default leaves an existing
                // user row for the same category in place.
                var whereCollection = categoryCollection.Select(entry => new Dictionary<string, string>
                {
                    { CleanerUncheckedTableColumn.EntryKey.ToString(), entry["EntryKey"] },
                    { CleanerUncheckedTableColumn.Source.ToString(), CleanerCheckedStore.SourceRule }
                }).ToList();

                _databaseService.BulkUpdateInsert("CleanerUnchecked", categoryCollection, whereCollection);
            }
        }

        /// <summary>
        /// Computes the actual scan results in order to take into account
        /// the user decisions.
        /// </summary>
        private void UpdateScanResults()
        {
            // Inner join on EntryKey with UserChecked "1": each scan result whose key is in the
            // unchecked table and still marked checked is found here.
            var results = _databaseService.SelectInnerJoin(_scanResultsTableName, _uncheckedTableName, new Dictionary<string, string> { { _uncheckedTableName + ".EntryKey", _scanResultsTableName + ".EntryKey" } }, new Dictionary<string, string> { { _scanResultsTableName + ".UserChecked", "1" } });
            if (results.Any())
            {
                var updates = new List<Dictionary<string, string>>();
                var wheres = new List<Dictionary<string, string>>();
                foreach (var item in results)
                {
                    // Each scan result found is set to UserChecked "0", matched by its Id.
                    updates.Add(new Dictionary<string, string> { { "UserChecked", "0" } });
                    wheres.Add(new Dictionary<string, string> { { "Id", item["Id"] } });
                }
                _databaseService.BulkUpdate(_scanResultsTableName, updates, wheres);
            }
        }

        public void Reset()
        {
            // Deletes rule rows without a ContentType filter, so the rule defaults of every
            // content type are removed, while user rows stay.
            _databaseService.Delete("CleanerUnchecked", new Dictionary<string, string>{{CleanerUncheckedTableColumn.Source.ToString(), SourceRule}});
        }

        /// <summary>
        /// Applies specified scan results to the session temporary database
        /// Default behavior is to exclude existing engine specified results
        /// </summary>
        public void Apply()
        {
            CreateCategoryDefaults();

            UpdateScanResults();
        }

        public void SetCategory(string entryKey, bool isChecked)
        {
            // Matches on EntryKey alone, unlike SetAllCategories, so a row of either source with
            // this key is the one matched.
            var where = new List<Dictionary<string, string>>
            {
                new Dictionary<string, string>
                {
                    { CleanerUncheckedTableColumn.EntryKey.ToString(), entryKey }
                }
            };

            var updates = new List<Dictionary<string, string>>
            {
                new Dictionary<string, string>
                {
                    { CleanerUncheckedTableColumn.ContentType.ToString(), _itemContent },
                    { CleanerUncheckedTableColumn.EntryKey.ToString(), entryKey },
                    { CleanerUncheckedTableColumn.Source.ToString(), SourceUser },
                    { CleanerUncheckedTableColumn.Checked.ToString(), TableHelper.FromBool(isChecked) }
                }
            };

            _databaseService.BulkUpdateInsert("CleanerUnchecked", updates, where);
        }

        public void SetAllCategories(bool isChecked, Dictionary<string, string> where = null)
        {
            var insertCollection = new List<Dictionary<string, string>>();
            var whereCollection = new List<Dictionary<string, string>>();

            // The where argument, when given, narrows the categories read through
            // ResultItemsCache.
            var categories = ResultItemsCache.GetAllCategories(_databaseService, where);
            foreach (var category in categories)
            {
                var item = ResultItemsCache.ValidateEntry(_databaseService, category);

                // Built the same way as in CreateCategoryDefaults, so user rows share keys with
                // rule rows.
                var entryKey = item["RuleCategory"] + item["RuleSubcategory"];
                insertCollection.Add(new Dictionary<string, string>
                    {
                        { CleanerUncheckedTableColumn.ContentType.ToString(), _itemContent },
                        { CleanerUncheckedTableColumn.EntryKey.ToString(), entryKey },
                        { CleanerUncheckedTableColumn.Source.ToString(), SourceUser },
                        { CleanerUncheckedTableColumn.Checked.ToString(), TableHelper.FromBool(isChecked) }
                    });

                // Matching on EntryKey and SourceUser updates only user rows, leaving rule rows
                // for the same key in place.
                whereCollection.Add(new Dictionary<string, string>
                    {
                        { CleanerUncheckedTableColumn.EntryKey.ToString(), entryKey },
                        { CleanerUncheckedTableColumn.Source.ToString(), SourceUser }
                    });
            }

            _databaseService.BulkUpdateInsert("CleanerUnchecked", insertCollection, whereCollection);
        }

        public void SetDefaultCategories(bool keepUserChoice)
        {
            // With keepUserChoice only this content type's rule rows are deleted; otherwise its
            // user rows go as well, and the defaults are then rebuilt.
            if (keepUserChoice)
            {
                _databaseService.Delete("CleanerUnchecked", new Dictionary<string, string>{{CleanerUncheckedTableColumn.ContentType.ToString(), _itemContent}, { CleanerUncheckedTableColumn.Source.ToString(), SourceRule }});
            }
            else
            {
                _databaseService.Delete("CleanerUnchecked", new Dictionary<string, string>{{CleanerUncheckedTableColumn.ContentType.ToString(), _itemContent}});
            }

            CreateCategoryDefaults();
        }

        public void SetItem(string entryKey, bool isChecked)
        {
            // The key is stored lowercased; a checked item is one whose key is absent from the
            // unchecked table.
            var item = new DatabaseBackendExecuteResultItem{{CleanerUncheckedTableColumn.EntryKey.ToString(), entryKey.ToLower()}};

            if (isChecked)
            {
                _databaseService.Delete(_uncheckedTableName, item);
            }
            else
            {
                _databaseService.Insert(_uncheckedTableName, item);
            }
        }

        public void SetAllItems(DatabaseBackendExecuteResults items, bool isChecked)
        {
            // Keys are taken from each item's EntryKey as given, without lowercasing.
            var entryKeys = items.Select(item => new Dictionary<string, string>{{ CleanerUncheckedTableColumn.EntryKey.ToString(), item["EntryKey"] }}).ToList();

            if (isChecked)
            {
                _databaseService.BulkDelete(_uncheckedTableName, entryKeys);
            }
            else
            {
                _databaseService.BulkInsert(_uncheckedTableName, entryKeys);
            }
        }

        public void Clear()
        {
            // Empties only this content type's unchecked-items table; the category rows in
            // CleanerUnchecked are kept.
            _databaseService.Clear(_uncheckedTableName);
        }

        // retrieves the value of the specified entry from the unchecked categories table
        public static bool IsCategoryChecked(string entry, IDatabaseService dbService)
        {
            // Rows are selected by EntryKey alone, across all content types and both sources.
            var entryRow = dbService.Select("CleanerUnchecked", new Dictionary<string, string> { { CleanerUncheckedTableColumn.EntryKey.ToString(), entry } });
            
            if (entryRow.Any())
            {
                // Starts from the first row's value; a user row found next overrides it, the last
                // user row winning. Example: a rule row with "0" and a user row with "1" give
                // true.
                var state = TableHelper.ToBool(entryRow.First()[CleanerUncheckedTableColumn.Checked.ToString()]);

                foreach (var row in entryRow.Where(item => item[CleanerUncheckedTableColumn.Source.ToString()].Equals(CleanerCheckedStore.SourceUser)))
                {
                    state = TableHelper.ToBool(row[CleanerUncheckedTableColumn.Checked.ToString()]);
                }

                return state;
            }

            // A category with no row at all counts as checked.
            return true;
        }

        #endregion
        #endregion
    }
}
