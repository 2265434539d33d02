using Dalrotia.Optimizer.Common.Tools;
using Dalrotia.Optimizer.Core.Common.Library;
using Dalrotia.Optimizer.Core.Host.Database;
using Dalrotia.Optimizer.Core.Services.Interface;
using Microsoft.Practices.Unity;
using System.Collections.Generic;
using System.IO;

namespace Dalrotia.Optimizer.Core.DeviceOptimization.Scanner
{
  // Observable scanner
  public class RecycleBinScanner : ScannerNativeBase
  {
    // take care of shell path\subdir, this type of paths are different
    // rule "desktop.ini" in $Recycle.Bin\<sid>\File1.ext\ is different than
    // the rule "desktop.ini" in $Recycle.Bin\<sid>\File2.ext\Subdir\

    #region (constructors)

    public RecycleBinScanner()
      : base()
    {
      // Store cleaner name specific values
      CleanerName = CleanerName.Recycle;
      AddItemContent(CleanerItemContent.File, "CleanerFileItems");

      // License features
      AnalyseFeature = LicenseFeature.FeatureDeleteTempFilesQuick;
      AnalyseFullFeature = LicenseFeature.FeatureDeleteTempFiles;
    }

    #endregion (constructors)

    #region (methods)

    protected override void RegisterBackends(Dictionary<string, ICleanerBackend> backends)
    {
      // Registered under the fixed name "Recycle" rather than CleanerName. The Backend column below
      // uses the same string.
      backends.Add("Recycle", Container.Resolve<ICleanerBackend>("Recycle"));
    }

    protected override void UnloadExclusions()
    {
      Exclusions.Unload(ExclusionType.FilesIs);
    }

    protected override void OnItemFound(ICleanerItem item)
    {
      /* Note: the OnItemFound is called in the scan loop of
       * the cleaner backend. The thread loading the files waits
       * until this function returns and cannot stop until this
       * function have finished.
       */
      if (item is ICleanerFileItem)
      {
        // No exclusion lists are matched for recycle bin items; only the one-click mapping can
        // drop them.
        if (OneClickFixMapping != null && !OneClickFixMapping.MapItem(item))
        {
          return;
        }

        ICleanerFileItem fileItem = (ICleanerFileItem)item;

        // Use datebase constant to access the columns
        // Fill script independend row item data
        TableRowItem row = new TableRowItem();
        // Directories fold their name into FilePath and leave FileName empty, the same way as in
        // the junk scanner.
        bool isDir = (fileItem.Attributes & (uint)FileAttributes.Directory) > 0;

        row[CleanerFileItemsColumn.Backend] = "Recycle"; // Target
        row[CleanerFileItemsColumn.RuleCategory] = fileItem.RuleCategory; // Category
        row[CleanerFileItemsColumn.RuleSubcategory] = fileItem.RuleSubcategory; // Subcategory
        row[CleanerFileItemsColumn.RuleChecked] = row[CleanerFileItemsColumn.UserChecked] = fileItem.Checked != 0; // Check
        row[CleanerFileItemsColumn.Path] = isDir ? Path.Combine(fileItem.FilePath, fileItem.FileName) : fileItem.FilePath;
        row[CleanerFileItemsColumn.FileName] = isDir ? "" : fileItem.FileName;
        row[CleanerFileItemsColumn.FileSize] = fileItem.Size;
        row[CleanerFileItemsColumn.Attributes] = fileItem.Attributes;
        row[CleanerFileItemsColumn.Warning] = fileItem.Warning; // Warning
        // Keyed on EntryKey rather than FullFileName. This matters because identical names in
        // different recycled entries are treated as different items.
        row[CleanerFileItemsColumn.EntryKey] = fileItem.EntryKey.ToLower();
        row["ModifiedTime"] = fileItem.ModifiedTime;

        AddToScanResults(CleanerItemContent.File, row);
      }
      else
      {
        Log.Error(LogModule.JunkScanner, "OnItemFound wrong item type (non file): " + item.RuleCategory + " " + item.RuleSubcategory + " " + item.Content);
      }
    }

    #endregion (methods)
  }
}
