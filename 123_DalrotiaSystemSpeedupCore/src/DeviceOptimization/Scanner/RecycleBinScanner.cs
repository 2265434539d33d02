/*
 * Turns recycle-bin cleaner items into rows of the file table for the scan results. The
 * constructor fixes the cleaner identity, the single file table and the license features, and
 * RegisterBackends supplies one backend resolved from the container under the key "Recycle". The
 * Recycle exclusions loaded by LoadExclusions are what OnItemFound matches against. Each file item
 * passes through the optional one-click mapping and then the static and dynamic exclusions. Only
 * then is it converted into a row and added.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Dalrotia.SystemSpeedup.Core.Common.Library;
using Dalrotia.SystemSpeedup.Core.Host.Database;
using Dalrotia.SystemSpeedup.Core.Host.Services.Utilities;
using Dalrotia.SystemSpeedup.Core.Services.Interface;
using Dalrotia.Optimizer.Common.Tools;
using Microsoft.Practices.Unity;

namespace Dalrotia.SystemSpeedup.Core.DeviceOptimization.Scanner
{
    public class RecycleBinScanner : ScannerNativeBase
    {
        public RecycleBinScanner()
        {
            CleanerName = CleanerName.Recycle;
            // Registers the file content kind and its table name; OnItemFound only ever produces
            // rows of this content.
            AddItemContent(CleanerItemContent.File, "CleanerFileItems");
            AnalyseFeature = LicenseFeature.RecycleBinCleanerAnalyse;
            AnalyseFullFeature = LicenseFeature.RecycleBinCleanerAnalyseFull;
        }

        protected override void RegisterBackends(Dictionary<String, ICleanerBackend> backends)
        {
            // The same key names the backend in the dictionary and in the container, and
            // OnItemFound writes it into each row's Backend column.
            backends.Add("Recycle", Container.Resolve<ICleanerBackend>("Recycle"));
        }

        protected override bool IsScannerModeSupported(MasterScannerMode mode)
        {
            // Every master scanner mode is accepted.
            return true;
        }

        protected override void LoadExclusions()
        {
            // If loading the Recycle exclusions throws, the base exclusions are skipped as well.
            // The error is only logged, not rethrown, so the scan goes on without exclusions.
            try
            {
                Exclusions.Load(ExclusionType.Recycle, SessionId);
                base.LoadExclusions();
            }
            catch (Exception e)
            {
                Log.Error(LogModules, "Can't load exlusions " + ExclusionType.Recycle + ": " + e.Message);
            }
        }

        protected override void UnloadExclusions()
        {
            Exclusions.Unload(ExclusionType.Recycle);
        }

        protected override void OnItemFound(ICleanerItem item)
        {
            // Items that are not file items fall through to the error log at the end and are never
            // added.
            if (item is ICleanerFileItem)
            {
                if (OneClickFixMapping != null)
                {
                    // When a one-click mapping is present, an item it rejects is dropped silently,
                    // before any exclusion check.
                    if (!OneClickFixMapping.MapItem(item))
                    {
                        return;
                    }
                }
                var fileItem = (ICleanerFileItem)item;
                var location = CleanerItemHelper.GetLocation(fileItem);

                if (Exclusions.Match(ExclusionType.Recycle, location) ||
                    DynamicExclusions.Match(ExclusionType.Recycle, location))
                {
                    Log.Verbose(LogModule.DeviceOptimization, "OnItemFound File: " + fileItem.FullFileName + " is excluded");
                    return;
                }

                var resItem = new ScannerTableRowItem(CleanerItemContent.File);
                // A set Directory bit marks a folder. Then Path holds the folder itself (FilePath
                // combined with FileName) and FileName is empty, e.g. FilePath "a" and FileName
                // "b" give Path "a\b" and FileName "".
                var isFolder = (fileItem.Attributes & (int)FileAttributes.Directory) > 0;

                resItem[CleanerFileItemsColumn.Backend] = "Recycle";
                resItem[CleanerFileItemsColumn.RuleCategory] = item.RuleCategory;
                resItem[CleanerFileItemsColumn.RuleSubcategory] = item.RuleSubcategory;
                // Both flags start from the rule's Checked value, so the user's choice initially
                // matches the rule default.
                resItem[CleanerFileItemsColumn.RuleChecked] = resItem[CleanerFileItemsColumn.UserChecked] = item.Checked != 0;
                resItem[CleanerFileItemsColumn.Path] = isFolder ? Path.Combine(fileItem.FilePath, fileItem.FileName) : fileItem.FilePath;
                resItem[CleanerFileItemsColumn.FileName] = isFolder ? "" : fileItem.FileName;
                resItem[CleanerFileItemsColumn.FileSize] = fileItem.Size;
                resItem[CleanerFileItemsColumn.Attributes] = fileItem.Attributes;
                resItem[CleanerFileItemsColumn.ItemsCount] = fileItem.ItemsCount;
                resItem[CleanerFileItemsColumn.Warning] = item.Warning;
                // EntryKey is stored lower-cased, so keys that differ only in letter case give the
                // same value.
                resItem[CleanerFileItemsColumn.EntryKey] = fileItem.EntryKey.ToLower();
                resItem["ModifiedTime"] = fileItem.ModifiedTime;
                AddToScanResults(CleanerItemContent.File, resItem);
                return;
            }
            Log.Error(LogModule.DeviceOptimization, "OnItemFound wrong item type (non file): " +
                item.RuleCategory + " " + item.RuleSubcategory + " " + item.Content.ToString());
        }
    }
}
