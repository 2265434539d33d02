/*
 * Turns file items reported by the Msi backend into file result rows, building each row at once on
 * the thread that reports it. Only the complete-check mode is supported, and only PATH exclusions
 * are loaded. An item is dropped when OneClickFixMapping rejects it or when its location matches a
 * loaded or dynamic path exclusion.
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
    /// Implements the Msi Scanner Interface
    /// </summary>
    public class MsiScanner : ScannerNativeBase
    {
        /// <summary>
        /// Constructs a Scanner object
        /// </summary>
        public MsiScanner()
        {
            CleanerName = CleanerName.Msi;
            AddItemContent(CleanerItemContent.FileItem, "CleanerFileItems");
            AnalyseFeature = LicenseFeature.DEVICE_OPTIMIZATION;
            AnalyseFullFeature = LicenseFeature.DEVICE_OPTIMIZATION_PRO;
        }

        protected override void RegisterBackends(Dictionary<string, ICleanerBackend> backends)
        {
            // The literal "Msi" is both the registration key and the container name, and it is
            // written into each row's Backend column.
            backends.Add("Msi", Container.Resolve<ICleanerBackend>("Msi"));
        }

        /// <summary>
        /// Implements the IMasterScanner interface.
        /// Checks if the scanner supports this operation mode which is relevant for scan and clean
        /// </summary>
        /// <param name="mode"> The operation mode </param>
        protected override bool IsScannerModeSupported(MasterScannerMode mode)
        {
            // Any mode other than MODE_COMPLETECHECK makes this scanner report itself unsupported.
            return (mode == MasterScannerMode.MODE_COMPLETECHECK);
        }

        /// <summary>
        /// Loads the exclusions.
        /// </summary>
        protected override void LoadExclusions()
        {
            try
            {
                // If Load throws, base.LoadExclusions is skipped and the error is only logged.
                Exclusions.Load( ExclusionType.PATH, SessionId );
                base.LoadExclusions();
            }
            catch ( Exception ex )
            {
                Log.Error( LogModule.OD_PRIVACY_SCANNER, "Can't load exlusions " + ExclusionType.PATH.ToString() + ": " + ex.Message );
            }
        }

        /// <summary>
        /// Unloads the exclusions.
        /// </summary>
        protected override void UnloadExclusions()
        {
            Exclusions.Unload( ExclusionType.PATH );
        }

        protected override void OnItemFound(ICleanerItem item)
        {
            if (item is ICleanerFileItem fileItem)
            {
                // OneClickFixMapping, when present, can veto an item before any exclusion check.
                if (OneClickFixMapping != null && !OneClickFixMapping.MapItem(item))
                {
                    return;
                }
                var location = CleanerItemHelper.GetLocation(fileItem);
                // Either the loaded or the dynamic PATH exclusions are enough to skip the item.
                if (Exclusions.Match(ExclusionType.PATH, location) || DynamicExclusions.Match(ExclusionType.PATH, location))
                {
                    Log.Verbose(LogModule.OD_JUNK_SCANNER, "OnItemFound File: " + fileItem.FileName + " is excluded");
                    return;
                }
                
                var tableRow = new ScannerTableRowItem(CleanerItemContent.FileItem);
                // Directory entries get FilePath joined with FileName as their Path (C:\Installer
                // and Pkg give C:\Installer\Pkg) and an empty FileName; files keep them separate.
                var isDirectory = (fileItem.Attributes & (int)System.IO.FileAttributes.Directory) > 0;
                tableRow[CleanerFileItemsColumn.Backend] = "Msi";
                tableRow[CleanerFileItemsColumn.RuleCategory] = fileItem.RuleCategory;
                tableRow[CleanerFileItemsColumn.RuleSubcategory] = fileItem.RuleSubcategory;
                // The numeric Checked flag becomes a bool; rule and user check columns start
                // equal.
                tableRow[CleanerFileItemsColumn.RuleChecked] = tableRow[CleanerFileItemsColumn.UserChecked] = fileItem.Checked != 0;
                tableRow[CleanerFileItemsColumn.Path] = isDirectory ? Path.Combine(fileItem.FilePath, fileItem.FileName) : fileItem.FilePath;
                tableRow[CleanerFileItemsColumn.FileName] = isDirectory ? "" : fileItem.FileName;
                tableRow[CleanerFileItemsColumn.FileSize] = fileItem.Size;
                tableRow[CleanerFileItemsColumn.Attributes] = fileItem.Attributes;
                // Every row counts as a single item, whatever the backend reports.
                tableRow[CleanerFileItemsColumn.ItemsCount] = 1;
                tableRow[CleanerFileItemsColumn.Warning] = fileItem.Warning;
                // The key comes from the item's EntryKey, lower-cased so it does not depend on the
                // backend's letter case.
                tableRow[CleanerFileItemsColumn.EntryKey] = fileItem.EntryKey.ToLower();
                tableRow["ModifiedTime"] = fileItem.ModifiedTime;
                AddToScanResults(CleanerItemContent.FileItem, tableRow);
            }
            else
            {
                // Non-file items are logged and not added to the results.
                Log.Error(LogModule.OD_JUNK_SCANNER, "OnItemFound wrong item type (non file): " + item.RuleCategory + " " + item.RuleSubcategory + " " + item.Content.ToString());
            }
        }
    }
}
