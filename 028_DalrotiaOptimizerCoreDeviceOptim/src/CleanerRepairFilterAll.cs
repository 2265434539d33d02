namespace Dalrotia.Optimizer.Core.DeviceOptimization
{
    using System.Collections.Generic;
    using System.Linq;
    using Dalrotia.Optimizer.Core.Host.Database;
    using Dalrotia.Optimizer.Core.Services.Interface;

    using Microsoft.Practices.Unity;
    using Dalrotia.Optimizer.Infrastructure.Database;

    /// <summary>
    /// Filter for getting all cleaner items
    /// </summary>
    public class CleanerRepairFilterAll : CleanerRepairFilter, ICleanerRepairFilter
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="CleanerRepairFilterAll"/> class.
        /// </summary>
        /// <param name="container">The container.</param>
        public CleanerRepairFilterAll(IUnityContainer container)
            : base(container) 
        { 
        }

        /// <summary>
        /// Customs the where statements.
        /// </summary>
        /// <param name="where">Where.</param>
        protected virtual void CustomWhereStatements(DatabaseBackendExecuteResultItem where)
        {
        }

        /// <summary>
        /// Gets the items.
        /// </summary>
        /// <param name="itemContent">The item content.</param>
        /// <param name="limit">The limit.</param>
        /// <param name="files">The files.</param>
        /// <param name="size">The size.</param>
        /// <returns></returns>
        public DatabaseBackendExecuteResults GetItems(CleanerItemContent itemContent, int limit, ref long files, ref long size)
        {
            var where = new DatabaseBackendExecuteResultItem();

            // This is an empty hook in this class; the save and default subclasses add RuleChecked
            // = 1 here to narrow the selection.
            CustomWhereStatements(where);

            // The limit is passed straight to SelectRange and rows are ordered by Id ascending, so
            // repeated calls with the same limit return the same leading rows. ScanResultsTable is
            // indexed without a ContainsKey check, so an itemContent that has no table throws here
            // instead of returning an empty result.
            var returns = _databaseService.SelectRange(TableHelper.ScanResultsTable[itemContent], where, "Id", "Asc", limit, -1);

            // The files and size counters are added to, not reset, so a caller can total several
            // calls. A row with no "FileSize" column adds zero to the size.
            files += returns.Count;
            size += returns.Sum(item => GetFileSize(item));

            return returns;
        }
    }

    /// <summary>
    /// A filter for checked only scan items
    /// </summary>
    public class CleanerRepairFilterCheckedOnly : CleanerRepairFilter, ICleanerRepairFilter
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="CleanerRepairFilterCheckedOnly"/> class.
        /// </summary>
        /// <param name="container">The container.</param>
        public CleanerRepairFilterCheckedOnly(IUnityContainer container)
            : base(container) 
        { 
        }

        /// <summary>
        /// Gets the where statement.
        /// </summary>
        /// <param name="category">The category.</param>
        /// <param name="subCategory">The sub-category.</param>
        /// <returns></returns>
        protected virtual DatabaseBackendExecuteResultItem GetWhereStatement(DatabaseBackendExecuteResultItem category, DatabaseBackendExecuteResultItem subCategory)
        {
            // A row must belong to this category and subcategory and be marked UserChecked = 1.
            // Subclasses may add further conditions.
            var where = new DatabaseBackendExecuteResultItem();
            where.Add("RuleCategory", category["RuleCategory"]);
            where.Add("RuleSubcategory", subCategory["RuleSubcategory"]);
            where.Add("UserChecked", "1");

            return where;
        }

        /// <summary>
        /// Gets the items.
        /// </summary>
        /// <param name="itemContent">The item content.</param>
        /// <param name="limit">The limit.</param>
        /// <param name="files">The files.</param>
        /// <param name="size">The size.</param>
        /// <returns></returns>
        public DatabaseBackendExecuteResults GetItems(CleanerItemContent itemContent, int limit, ref long files, ref long size)
        {
            // An itemContent with no scan results table yields an empty result, and files and size
            // are left unchanged.
            if (!TableHelper.ScanResultsTable.ContainsKey(itemContent))
            {
                return new DatabaseBackendExecuteResults();
            }

            var returns = new DatabaseBackendExecuteResults();

            var categories = _databaseService.SelectDistinct(TableHelper.ScanResultsTable[itemContent], "RuleCategory", new Dictionary<string, string>());

            foreach (var item in categories)
            {
                // Subcategories are fetched separately for each category, so the same subcategory
                // name under two categories counts as two separate groups.
                var subCategories = _databaseService.SelectDistinct(TableHelper.ScanResultsTable[itemContent], "RuleSubcategory", new Dictionary<string, string> { { "RuleCategory", item["RuleCategory"] } });

                foreach (var subItem in subCategories)
                {
                    // The checked-state key joins category and subcategory with no separator. For
                    // example, "A" + "BC" and "AB" + "C" both give "ABC" and share one stored
                    // state.
                    var categoryChecked = Host.Services.Utilities.CleanerCheckedStore.IsCategoryChecked(item["RuleCategory"] + subItem["RuleSubcategory"], _databaseService);

                    if (categoryChecked)
                    {
                        var where = GetWhereStatement(item, subItem);
                        // Each subcategory query is capped at the limit by itself, so the combined
                        // list can grow past the limit before the check below runs.
                        var result = _databaseService.SelectRange(TableHelper.ScanResultsTable[itemContent], where, "Id", "Asc", limit, -1);

                        files += result.Count;
                        size += result.Sum(subItem2 => GetFileSize(subItem2));

                        returns.AddRange(result);

                        // The check is strictly greater than, so a list of exactly the limit keeps
                        // looping. When it stops early, the returned list can hold up to one full
                        // extra query's worth of rows beyond the limit, and files and size already
                        // include all of them.
                        if (returns.Count > limit)
                        {
                            return returns;
                        }
                    }
                }
            }

            return returns;
        }
    }

    /// <summary>
    /// A filter for check only with exclusion of a category
    /// </summary>
    public class CleanerRepairFilterCheckedOnlyWithExclusion : CleanerRepairFilter, ICleanerRepairFilter
    {
        /// <summary>
        /// The excluded category
        /// </summary>
        private readonly string _exclusion;

        /// <summary>
        /// Initializes a new instance of the <see cref="CleanerRepairFilterCheckedOnlyWithExclusion"/> class.
        /// </summary>
        /// <param name="container">The container.</param>
        /// <param name="exclusion">The exclusion.</param>
        public CleanerRepairFilterCheckedOnlyWithExclusion(IUnityContainer container, string exclusion)
            : base(container) 
        {
            _exclusion = exclusion;
        }

        /// <summary>
        /// Gets the where statement.
        /// </summary>
        /// <param name="category">The category.</param>
        /// <param name="subCategory">The sub-category.</param>
        /// <returns></returns>
        protected virtual DatabaseBackendExecuteResultItem GetWhereStatement(DatabaseBackendExecuteResultItem category, DatabaseBackendExecuteResultItem subCategory)
        {
            var where = new DatabaseBackendExecuteResultItem();
            where.Add("RuleCategory", category["RuleCategory"]);
            where.Add("RuleSubcategory", subCategory["RuleSubcategory"]);
            where.Add("UserChecked", "1");

            return where;
        }

        /// <summary>
        /// Gets the items.
        /// </summary>
        /// <param name="itemContent">The item content.</param>
        /// <param name="limit">The limit.</param>
        /// <param name="files">The files.</param>
        /// <param name="size">The size.</param>
        /// <returns></returns>
        public DatabaseBackendExecuteResults GetItems(CleanerItemContent itemContent, int limit, ref long files, ref long size)
        {
            if (!TableHelper.ScanResultsTable.ContainsKey(itemContent))
            {
                return new DatabaseBackendExecuteResults();
            }

            var returns = new DatabaseBackendExecuteResults();

            var categories = _databaseService.SelectDistinct(TableHelper.ScanResultsTable[itemContent], "RuleCategory", new Dictionary<string, string>());

            foreach (var item in categories)
            {
                // do not consider exclusion category
                if (string.IsNullOrEmpty(_exclusion) || !item["RuleCategory"].Equals(_exclusion))
                {
                    var subCategories = _databaseService.SelectDistinct(TableHelper.ScanResultsTable[itemContent], "RuleSubcategory", new Dictionary<string, string> { { "RuleCategory", item["RuleCategory"] } });

                    foreach (var subItem in subCategories)
                    {
                        // The key is built the same way as in CleanerRepairFilterCheckedOnly, so
                        // both filters read the same stored checked state.
                        var categoryChecked = Host.Services.Utilities.CleanerCheckedStore.IsCategoryChecked(item["RuleCategory"] + subItem["RuleSubcategory"], _databaseService);

                        if (categoryChecked)
                        {
                            var where = GetWhereStatement(item, subItem);
                            var result = _databaseService.SelectRange(TableHelper.ScanResultsTable[itemContent], where, "Id", "Asc", limit, -1);

                            files += result.Count;
                            size += result.Sum(subItem2 => GetFileSize(subItem2));

                            returns.AddRange(result);

                            // The same early stop as in CleanerRepairFilterCheckedOnly: the result
                            // can go past the limit, and the counters include every row that was
                            // added.
                            if (returns.Count > limit)
                            {
                                return returns;
                            }
                        }
                    }
                }
            }

            return returns;
        }
    }

    /// <summary>
    /// A filter for checked only items to save
    /// </summary>
    public class CleanerRepairFilterCheckedSaveOnly : CleanerRepairFilterCheckedOnly
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="CleanerRepairFilterCheckedSaveOnly"/> class.
        /// </summary>
        /// <param name="container">The container.</param>
        public CleanerRepairFilterCheckedSaveOnly(IUnityContainer container)
            : base(container) 
        { 
        }

        /// <summary>
        /// Gets the where statement.
        /// </summary>
        /// <param name="category">The category.</param>
        /// <param name="subCategory">The sub-category.</param>
        /// <returns></returns>
        protected override DatabaseBackendExecuteResultItem GetWhereStatement(DatabaseBackendExecuteResultItem category, DatabaseBackendExecuteResultItem subCategory)
        {
            // This adds RuleChecked = 1 to the UserChecked condition, so a row must be checked
            // both by the user and by its rule.
            var where = new DatabaseBackendExecuteResultItem();
            where.Add("RuleCategory", category["RuleCategory"]);
            where.Add("RuleSubcategory", subCategory["RuleSubcategory"]);
            where.Add("UserChecked", "1");
            where.Add("RuleChecked", "1");

            return where;
        }
    }

    /// <summary>
    /// A filter for getting all items to be saved
    /// </summary>
    public class CleanerRepairFilterAllSave : CleanerRepairFilterAll
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="CleanerRepairFilterAllSave"/> class.
        /// </summary>
        /// <param name="container">The container.</param>
        public CleanerRepairFilterAllSave(IUnityContainer container)
            : base(container) 
        { 
        }

        /// <summary>
        /// Customs the where statements.
        /// </summary>
        /// <param name="where">Where.</param>
        protected override void CustomWhereStatements(DatabaseBackendExecuteResultItem where)
        {
            where.Add("RuleChecked", "1");
        }
    }

    /// <summary>
    /// A filter for checked only items to save
    /// </summary>
    public class CleanerRepairFilterDefaultCheckedOnly : CleanerRepairFilterCheckedOnly
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="CleanerRepairFilterDefaultCheckedOnly"/> class.
        /// </summary>
        /// <param name="container">The container.</param>
        public CleanerRepairFilterDefaultCheckedOnly(IUnityContainer container)
            : base(container) 
        { 
        }

        /// <summary>
        /// Gets the where statement.
        /// </summary>
        /// <param name="category">The category.</param>
        /// <param name="subCategory">The sub-category.</param>
        /// <returns></returns>
        protected override DatabaseBackendExecuteResultItem GetWhereStatement(DatabaseBackendExecuteResultItem category, DatabaseBackendExecuteResultItem subCategory)
        {
            // The conditions are the same as in CleanerRepairFilterCheckedSaveOnly; the two
            // classes differ only in name.
            var where = new DatabaseBackendExecuteResultItem();
            where.Add("RuleCategory", category["RuleCategory"]);
            where.Add("RuleSubcategory", subCategory["RuleSubcategory"]);
            where.Add("UserChecked", "1");
            where.Add("RuleChecked", "1");

            return where;
        }
    }

    /// <summary>
    /// A filter for getting all items to be saved
    /// </summary>
    public class CleanerRepairFilterAllDefault : CleanerRepairFilterAll
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="CleanerRepairFilterAllDefault"/> class.
        /// </summary>
        /// <param name="container">The container.</param>
        public CleanerRepairFilterAllDefault(IUnityContainer container)
            : base(container) 
        { 
        }

        /// <summary>
        /// Customs the where statements.
        /// </summary>
        /// <param name="where">Where.</param>
        protected override void CustomWhereStatements(DatabaseBackendExecuteResultItem where)
        {
            where.Add("RuleChecked", "1");
        }
    }
}
