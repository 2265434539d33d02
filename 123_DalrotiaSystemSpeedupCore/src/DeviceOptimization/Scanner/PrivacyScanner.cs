/*
 * Turns privacy findings of three kinds, file, registry and database items, into result rows in
 * the matching result tables. Each reported item is first remapped through a CategoryMapping built
 * when the container is set, then may be vetoed by OneClickFixMapping, and is then routed by its
 * runtime type. Files and registry entries are checked against loaded and dynamic exclusions of
 * their own type; database items only against loaded PATH exclusions (for CLSID-flagged values)
 * and Cookie exclusions (for cookie subcategories). PATH, REGISTRY and Cookie exclusions are
 * loaded and unloaded together.
 */
using System;
using System.IO;
using Dalrotia.SystemSpeedup.Core.Common.Library;
using Dalrotia.SystemSpeedup.Core.Host.Database;
using System.Collections.Generic;
using Dalrotia.Optimizer.Common.Tools;
using Dalrotia.SystemSpeedup.Core.Host.Services.Utilities;
using Dalrotia.SystemSpeedup.Core.Services.Interface;
using Microsoft.Practices.Unity;

namespace Dalrotia.SystemSpeedup.Core.DeviceOptimization.Scanner
{
    /// <summary>
    /// Implements the Privacy Scanner Interface
    /// </summary>
    public class PrivacyScanner : ScannerNativeBase
    {
        /// <summary>
        /// Current category mapping scheme
        /// </summary>
        private CategoryMapping _categoryMapping;
        
        /// <summary>
        /// Constructs a Scanner object
        /// </summary>
        public PrivacyScanner()
        {
            CleanerName = CleanerName.Privacy;
            AddItemContent(CleanerItemContent.FileItem, "CleanerFileItems");
            AddItemContent(CleanerItemContent.RegistryItem, "CleanerRegistryItems");
            AddItemContent(CleanerItemContent.DatabaseItem, "CleanerDatabaseItems");
            AnalyseFeature = LicenseFeature.PRIVACY_OPTIMIZATION;
            AnalyseFullFeature = LicenseFeature.PRIVACY_OPTIMIZATION_PRO;
        }
        
        /// <summary>
        /// OnItemFound uses _categoryMapping without a null check, so this must run before any item
        /// is reported.
        /// </summary>
        protected override void OnContainerSet()
        {
            base.OnContainerSet();
            // The mapping is loaded from the definition file through the loader resolved from the
            // container.
            _categoryMapping = new CategoryMapping("sdf\\PrivacyMappings.sdf", 
                                                   Container.Resolve<IDefinitionFileLoaderBackend>());
        }

        protected override void RegisterBackends(Dictionary<string, ICleanerBackend> backends)
        {
            // One backend is registered, keyed and resolved by the CleanerName string.
            backends.Add(CleanerName.ToString(), Container.Resolve<ICleanerBackend>(CleanerName.ToString()));
        }

        /// <summary>
        /// Implements the IMasterScanner interface.
        /// Checks if the scanner supports this operation mode which is relevant for scan and clean
        /// </summary>
        /// <param name="mode"> The operation mode </param>
        protected override bool IsScannerModeSupported(MasterScannerMode mode)
        {
            // Every mode is accepted.
            return true;
        }

        /// <summary>
        /// Loads the exclusions.
        /// </summary>
        protected override void LoadExclusions()
        {
            try
            {
                // The three types load in order; if one throws, the later ones and
                // base.LoadExclusions are skipped and the error is only logged.
                Exclusions.Load(ExclusionType.PATH, SessionId);
                Exclusions.Load(ExclusionType.REGISTRY, SessionId);
                Exclusions.Load(ExclusionType.Cookie, SessionId);
                base.LoadExclusions();
            }
            catch (Exception ex)
            {
                Log.Error(LogModule.OD_PRIVACY_SCANNER, "Can't load exlusions: " + ex.Message);
            }
        }
        
        /// <summary>
        /// Unloads the exclusions.
        /// </summary>
        protected override void UnloadExclusions()
        {
            Exclusions.Unload(ExclusionType.PATH);
            Exclusions.Unload(ExclusionType.REGISTRY);
            Exclusions.Unload(ExclusionType.Cookie);
        }

        /// <summary>
        /// Callback handler for ItemFound events
        /// </summary>
        /// <param name="item">The detail structure holding information about the cleaner item.</param>
        protected override void OnItemFound(ICleanerItem item)
        {
            // The item is replaced by its mapped form, so the veto, the type checks and the
            // category columns below all see the remapped item.
            item = _categoryMapping.MapItem(item);
            if (OneClickFixMapping != null && !OneClickFixMapping.MapItem(item)) { return; }
            
            // Routing is by runtime type; an item matching none of the three interfaces falls
            // through to the error log.
            if (item is ICleanerFileItem fileItem)
            {
                var location = CleanerItemHelper.GetLocation(fileItem);
                Log.Verbose(LogModule.OD_JUNK_SCANNER, "OnItemFound File: " + item.RuleCategory + " " + item.RuleSubcategory + " " + fileItem.FullFileName);
                // Either the loaded or the dynamic PATH exclusions are enough to skip the file.
                if (Exclusions.Match(ExclusionType.PATH, location) || DynamicExclusions.Match(ExclusionType.PATH, location))
                {
                    Log.Verbose(LogModule.OD_JUNK_SCANNER, "OnItemFound File: " + fileItem.FullFileName + " is excluded");
                    return;
                }
                var tableRow = new ScannerTableRowItem(CleanerItemContent.FileItem);
                tableRow[CleanerFileItemsColumn.RuleCategory] = item.RuleCategory;
                tableRow[CleanerFileItemsColumn.RuleSubcategory] = item.RuleSubcategory;
                // The numeric Checked flag becomes a bool; rule and user check columns start
                // equal.
                tableRow[CleanerFileItemsColumn.RuleChecked] = tableRow[CleanerFileItemsColumn.UserChecked] = item.Checked != 0;
                tableRow[CleanerFileItemsColumn.Warning] = item.Warning;
                // FileName and FilePath are stored as reported, with no special handling for
                // directories.
                tableRow[CleanerFileItemsColumn.FileName] = fileItem.FileName;
                tableRow[CleanerFileItemsColumn.Path] = fileItem.FilePath;
                tableRow[CleanerFileItemsColumn.FileSize] = fileItem.Size;
                tableRow[CleanerFileItemsColumn.Attributes] = fileItem.Attributes;
                tableRow[CleanerFileItemsColumn.ItemsCount] = 1;
                // The full file name, lower-cased, is the row key.
                tableRow[CleanerFileItemsColumn.EntryKey] = fileItem.FullFileName.ToLower();
                tableRow["ModifiedTime"] = fileItem.ModifiedTime;
                AddToScanResults(CleanerItemContent.FileItem, tableRow);
            }
            else if (item is ICleanerRegistryItem registryItem)
            {
                var location = CleanerItemHelper.GetLocation(registryItem);
                Log.Verbose(LogModule.OD_JUNK_SCANNER, "OnItemFound Reg: " + item.RuleCategory + " " + item.RuleSubcategory + " " + registryItem.Key + " " + registryItem.Item);
                // Registry items are matched against REGISTRY exclusions, loaded or dynamic.
                if (Exclusions.Match(ExclusionType.REGISTRY, location) || DynamicExclusions.Match(ExclusionType.REGISTRY, location))
                {
                    Log.Verbose(LogModule.OD_JUNK_SCANNER, "OnItemFound Reg: " + registryItem.Key + " " + registryItem.Item + " is excluded");
                    return;
                }
                var tableRow = new ScannerTableRowItem(CleanerItemContent.RegistryItem);
                tableRow[CleanerFileItemsColumn.RuleCategory] = item.RuleCategory;
                tableRow[CleanerFileItemsColumn.RuleSubcategory] = item.RuleSubcategory;
                tableRow[CleanerFileItemsColumn.RuleChecked] = tableRow[CleanerFileItemsColumn.UserChecked] = item.Checked != 0;
                tableRow[CleanerFileItemsColumn.Warning] = item.Warning;
                tableRow[CleanerRegistryItemsColumn.Item] = registryItem.Item;
                tableRow[CleanerRegistryItemsColumn.Key] = registryItem.Key;
                // Key and value name are joined with no separator, then lower-cased:
                // HKCU\Software\App and Last give hkcu\software\applast.
                tableRow[CleanerRegistryItemsColumn.EntryKey] = (registryItem.Key + registryItem.Item).ToLower();
                AddToScanResults(CleanerItemContent.RegistryItem, tableRow);
            }
            else if (item is ICleanerDatabaseItem databaseItem)
            {
                Log.Verbose(LogModule.OD_JUNK_SCANNER, "OnItemFound Privacy: " + item.RuleCategory + " " + item.RuleSubcategory + " " + databaseItem.Database + " " + databaseItem.Value);
                // The row is built before the exclusion checks below; an excluded item just
                // returns and the row is discarded.
                var tableRow = new ScannerTableRowItem(CleanerItemContent.DatabaseItem);
                tableRow[CleanerFileItemsColumn.RuleCategory] = item.RuleCategory;
                tableRow[CleanerFileItemsColumn.RuleSubcategory] = item.RuleSubcategory;
                tableRow[CleanerFileItemsColumn.RuleChecked] = tableRow[CleanerFileItemsColumn.UserChecked] = item.Checked != 0;
                tableRow[CleanerFileItemsColumn.Warning] = item.Warning;
                // Size stays 0 unless the CLSID branch below can read the file's length.
                tableRow[CleanerDatabaseItemsColumn.FileSize] = 0;
                // Only an exact flag value equal to DATABASE_VALUE_ISCLSID takes this branch, not
                // any value that merely has that bit set.
                if (databaseItem.Flags == (uint)DatabaseValueFlags.DATABASE_VALUE_ISCLSID)
                {
                    // Only loaded PATH exclusions are consulted here; dynamic exclusions are not
                    // checked for database items.
                    if (Exclusions.Match(ExclusionType.PATH, CleanerItemHelper.GetLocation(databaseItem, ExclusionType.PATH)))
                    {
                        Log.Verbose(LogModule.OD_JUNK_SCANNER, "OnItemFound Privacy: " + databaseItem.Value + " is excluded");
                        return;
                    }
                    try
                    {
                        // Database is read as a file path; if the file is missing or unreadable,
                        // the exception is swallowed and the size stays 0.
                        var fSize = new FileInfo(databaseItem.Database).Length;
                        tableRow[CleanerDatabaseItemsColumn.FileSize] = fSize;
                    }
                    catch (Exception) { /* ignored */ }
                }
                // A case-insensitive substring test: a subcategory such as Browser Cookies
                // matches, and only then are Cookie exclusions consulted.
                if (item.RuleSubcategory.IndexOf("COOKIES", StringComparison.CurrentCultureIgnoreCase) >= 0 && 
                    Exclusions.Match(ExclusionType.Cookie, CleanerItemHelper.GetLocation(databaseItem, ExclusionType.Cookie)))
                {
                    Log.Verbose(LogModule.OD_JUNK_SCANNER, "OnItemFound Privacy: " + databaseItem.Value + " is excluded");
                    return;
                }
               
                tableRow[CleanerDatabaseItemsColumn.Database] = databaseItem.Database;
                tableRow[CleanerDatabaseItemsColumn.Format] = (int)databaseItem.Format;
                tableRow[CleanerDatabaseItemsColumn.Query] = databaseItem.Query;
                tableRow[CleanerDatabaseItemsColumn.Flags] = databaseItem.Flags;
                tableRow[CleanerDatabaseItemsColumn.Value] = databaseItem.Value;
                // Database path and query are joined and lower-cased to form the row key.
                tableRow[CleanerDatabaseItemsColumn.EntryKey] = (databaseItem.Database + databaseItem.Query).ToLower();
                AddToScanResults(CleanerItemContent.DatabaseItem, tableRow);
            }
            else
            {
                // Items of any other type are logged and not added to the results.
                Log.Error(LogModule.OD_JUNK_SCANNER, "OnItemFound wrong item type: " + item.RuleCategory + " " + item.RuleSubcategory + " " + item.Content.ToString());
            }
        }
    }
}
