/*
 * Tests two host services resolved from the host module's container: the one-click result list and
 * the file shredder. The result test fills the scan-result tables directly through
 * IDatabaseService and reads the categories through the asynchronous query-then-poll pair. It then
 * unchecks one category, clears the category cache and reads again to see that the uncheck
 * survives. The shredder test starts an asynchronous shred and polls its status until it leaves
 * WORKING.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Dalrotia.SystemSpeedup.Core.Services.Interface;
using Dalrotia.SystemSpeedup.Infrastructure.Database;
using Microsoft.Practices.Unity;
using Xunit;

namespace Dalrotia.SystemSpeedup.Tests
{
    /// <summary>The one-click results service and the file shredder, as the host Module registers them.</summary>
    public class OneClickResultsShredderTests : HostModuleTests
    {
        /// <summary>
        /// Starts the category query in one-click mode and polls GetQueryCategories every 20 ms
        /// until it stops answering Pending. It then flattens the categories into their
        /// subcategories, sorted by name, so callers can compare them in a fixed order.
        /// </summary>
        private List<ResultSubcategory> Categories(IResultItemsServiceHost results)
        {
            Assert.Equal(EResponse.Success, results.QueryCategories(new QueryCategoriesArgs { Mode = MasterScannerMode.OneClickFix }).Response);
            QueryCategoriesResponse response;
            while ((response = results.GetQueryCategories()).Response == EResponse.Pending) Thread.Sleep(20);
            return response.Categories.SelectMany(c => c.Subcategories).OrderBy(s => s.Subcategory).ToList();
        }

        [Fact] // one-click results page: the categories of a master scan's rows (junk files, registry keys), and a category's uncheck is kept
        public void One_click_results_list_the_scans_categories_and_keep_an_uncheck()
        {
            var db = _container.Resolve<IDatabaseService>();
            // Two junk-file rows in one subcategory with sizes 100 and 200 (100 * (i + 1)), so
            // that subcategory should show 2 items and 300 bytes.
            db.BulkInsert("CleanerFileItems", new[] { "a.tmp", "b.tmp" }.Select((name, i) => new Dictionary<string, string>
            {
                { "Backend", "Junk" }, { "RuleCategory", "STR_CAT_TEMP" }, { "RuleSubcategory", "STR_SUB_FILES" }, { "RuleChecked", "1" }, { "UserChecked", "1" },
                { "Path", "/tmp" }, { "FileName", name }, { "FileSize", (100 * (i + 1)).ToString() }, { "ItemsCount", "1" }, { "Warning", "" }, { "EntryKey", name },
            }).ToList());
            // One registry row with a warning text and no FileSize field, so its subcategory size
            // is expected to be 0.
            db.Insert("CleanerRegistryItems", new Dictionary<string, string>
            {
                { "Backend", "Registry" }, { "RuleCategory", "STR_CAT_REG" }, { "RuleSubcategory", "STR_SUB_RUN" }, { "RuleChecked", "1" }, { "UserChecked", "1" },
                { "Key", @"HKCU\Software\x" }, { "Item", "Run" }, { "Warning", "careful" }, { "EntryKey", "run" },
            });
            var results = _container.Resolve<IResultItemsServiceHost>();

            var listed = Categories(results);
            // Each subcategory is joined as Subcategory:ItemsCount:ItemsSize:Checked:Warning. The
            // file subcategory has an empty warning, hence its trailing colon.
            Assert.Equal(new[] { "STR_SUB_FILES:2:300:True:", "STR_SUB_RUN:1:0:True:careful" },
                listed.Select(s => string.Join(":", s.Subcategory, s.ItemsCount, s.ItemsSize, s.Checked, s.Warning)));

            results.SetCategoryChecked(new SetCategoryCheckedArgs { Category = "STR_CAT_REG", Value = false });
            // Waits up to 200 × 20 ms = 4 s for the check change to stop reporting Pending.
            for (var i = 0; i < 200 && results.GetStatusSetCategoryItemsChecked().Response == EResponse.Pending; i++) Thread.Sleep(20);
            db.Clear("CleanerItemsCache"); // as after the next scan: the categories are rebuilt, the uncheck comes from the check store
            // The file subcategory stays checked, and the registry subcategory, sorted second,
            // keeps its uncheck.
            Assert.Equal(new[] { true, false }, Categories(results).Select(s => s.Checked));
        }

        [Fact] // file shredder: a method whose engine only the Optimizer core (026) holds (Gutmann, 35 passes) overwrites and deletes the file
        public void File_shredder_shreds_with_a_method_of_the_optimizer_core()
        {
            var file = Path.Combine(_dir, "secret.txt");
            File.WriteAllText(file, "secret data");
            var shredder = _container.Resolve<IFileShredderServiceHost>();
            // Shred returns at once with WORKING; the 35-pass method is chosen by its
            // ShredderMethods value.
            Assert.Equal(EResponse.WORKING, shredder.Shred(new FileShredderArgs(new List<string> { file }, Core.Common.Library.FileShredder.Model.ShredderMethods.Gutmann__35_Passes)).Response);
            ShredderResponse status;
            // Polls up to 600 × 50 ms = 30 s while the status stays WORKING.
            for (var i = 0; i < 600 && (status = shredder.GetStatus()).Response == EResponse.WORKING; i++) Thread.Sleep(50);
            // Reads the status once more so the assertions see the final state, even when the loop
            // stopped on its count.
            status = shredder.GetStatus();
            Assert.False(File.Exists(file));
            Assert.Contains(file, status.FinishedArgs.DeletedFilesAndFolders);
            // The progress reports the method's pass total, 35.
            Assert.Equal(35, status.ProgressArgs.TotalPasses);
        }
    }
}
