/*
 * Turns file, registry and database items from the privacy backend into rows of the matching
 * content kind. Each item is first remapped through a category mapping loaded once the container
 * is set. It is then filtered by the one-click mapping and by the exclusions of its type, and its
 * row is added synchronously inside the backend callback. Exclusions for files, registry and
 * database values are loaded together and unloaded together.
 */
using Dalrotia.Optimizer.Common.Tools;
using Dalrotia.Optimizer.Core.Common.Library;
using Dalrotia.Optimizer.Core.Host.Database;
using Dalrotia.Optimizer.Core.Host.Services.Utilities;
using Dalrotia.Optimizer.Core.Services.Interface;
using Microsoft.Practices.Unity;
using System;
using System.Collections.Generic;
using System.IO;

namespace Dalrotia.Optimizer.Core.DeviceOptimization.Scanner
{
  // Observable scanner
  public class PrivacyScanner : ScannerNativeBase
  {
    #region (constructors)

    public PrivacyScanner()
      : base()
    {
      // Store cleaner name specific values
      CleanerName = CleanerName.Privacy;
      // One result kind is registered per item type that OnItemFound handles below.
      AddItemContent(CleanerItemContent.File, "CleanerFileItems");
      AddItemContent(CleanerItemContent.Registry, "CleanerRegistryItems");
      AddItemContent(CleanerItemContent.Database, "CleanerDatabaseItems");

      // License features
      AnalyseFeature = LicenseFeature.FeatureDeleteHistoryQuick;
      AnalyseFullFeature = LicenseFeature.FeatureDeleteHistory;
    }

    protected override void OnContainerSet()
    {
      base.OnContainerSet();
      // Built here rather than in the constructor because it needs a loader resolved from the
      // container. It must exist before any item arrives, since OnItemFound uses it without a null
      // check.
      _categoryMapping = new CategoryMapping("sdf\\PrivacyMappings.sdf", Container.Resolve<IDefinitionFileLoaderBackend>());
    }

    #endregion (constructors)

    #region (members)

    /// <summary>
    /// Remaps the category of each incoming item; used on every call to OnItemFound.
    /// </summary>
    CategoryMapping _categoryMapping;

    #endregion (members)

    #region (methods)

    protected override void RegisterBackends(Dictionary<string, ICleanerBackend> backends)
    {
      // One backend, resolved and keyed by the cleaner's name.
      backends.Add(CleanerName.ToString(), Container.Resolve<ICleanerBackend>(CleanerName.ToString()));
    }

    /// <summary>
    /// load the exclusions for this scan type
    /// </summary>
    protected override void LoadExclusions()
    {
      // If any Load throws, the error is logged, the later loads and base.LoadExclusions are
      // skipped, and the scan continues.
      try
      {
        Exclusions.Load(ExclusionType.FilesIs, SessionId);
        Exclusions.Load(ExclusionType.RegistryIs, SessionId);
        Exclusions.Load(ExclusionType.PrivacyDatabaseValueIs, SessionId);
        base.LoadExclusions();
      }
      catch (Exception e)
      {
        Log.Error(LogModule.DeviceOptimization, "Can't load exlusions: " + e.Message);
      }
    }

    /// <summary>
    /// Unloads the same three exclusion types that LoadExclusions loads.
    /// </summary>
    protected override void UnloadExclusions()
    {
      Exclusions.Unload(ExclusionType.FilesIs);
      Exclusions.Unload(ExclusionType.RegistryIs);
      Exclusions.Unload(ExclusionType.PrivacyDatabaseValueIs);
    }

    protected override void OnItemFound(ICleanerItem item)
    {
      /* Note: the OnItemFound is called in the scan loop of
       * the cleaner backend. The thread loading the files waits
       * until this function returns and cannot stop until this
       * function have finished.
       */
      item = _categoryMapping.MapItem(item);

      // This check sees the item after category remapping, so the one-click mapping works on the
      // mapped categories.
      if (OneClickFixMapping != null && !OneClickFixMapping.MapItem(item))
      {
        return;
      }

      // Use datebase constant to access the columns
      // Fill script independend row item data
      TableRowItem row = new TableRowItem();
      // These shared fields are written with the file-item column constants for every item type,
      // before the type is known.
      row[CleanerFileItemsColumn.RuleCategory] = item.RuleCategory; // Category
      row[CleanerFileItemsColumn.RuleSubcategory] = item.RuleSubcategory; // Subcategory
      row[CleanerFileItemsColumn.RuleChecked] = row[CleanerFileItemsColumn.UserChecked] = item.Checked != 0; // Check
      row[CleanerFileItemsColumn.Warning] = item.Warning; // Warning

      // ------- New FileItem case -------
      if (item is ICleanerFileItem)
      {
        ICleanerFileItem fileItem = (ICleanerFileItem)item;
        string location = CleanerItemHelper.GetLocation(fileItem);
        Log.Verbose(LogModule.JunkScanner, "OnItemFound File: " + item.RuleCategory + " " + item.RuleSubcategory + " " + fileItem.FullFileName);
        // A file is skipped if its location matches a loaded or a dynamic FilesIs exclusion.
        if (Exclusions.Match(ExclusionType.FilesIs, location) || DynamicExclusions.Match(ExclusionType.FilesIs, location))
        {
          Log.Verbose(LogModule.JunkScanner, "OnItemFound File: " + fileItem.FullFileName + " is excluded");
          return;
        }

        row[CleanerFileItemsColumn.FileName] = fileItem.FileName;
        row[CleanerFileItemsColumn.Path] = fileItem.FilePath;
        row[CleanerFileItemsColumn.FileSize] = fileItem.Size;
        row[CleanerFileItemsColumn.Attributes] = fileItem.Attributes;
        // Lowercased full name, so keys compare case-insensitively.
        row[CleanerFileItemsColumn.EntryKey] = fileItem.FullFileName.ToLower(); // Full includes filename already
        row["ModifiedTime"] = fileItem.ModifiedTime;

        AddToScanResults(CleanerItemContent.File, row);
      }
      // ------- New RegistryItem case -------
      else if (item is ICleanerRegistryItem)
      {
        ICleanerRegistryItem regItem = (ICleanerRegistryItem)item;
        string location = CleanerItemHelper.GetLocation(regItem);
        Log.Verbose(LogModule.JunkScanner, "OnItemFound Reg: " + item.RuleCategory + " " + item.RuleSubcategory + " " + regItem.Key + " " + regItem.Item);
        // Registry items use RegistryIs exclusions, both loaded and dynamic.
        if (Exclusions.Match(ExclusionType.RegistryIs, location) || DynamicExclusions.Match(ExclusionType.RegistryIs, location))
        {
          Log.Verbose(LogModule.JunkScanner, "OnItemFound Reg: " + regItem.Key + " " + regItem.Item + " is excluded");
          return;
        }

        row[CleanerRegistryItemsColumn.Item] = regItem.Item;
        row[CleanerRegistryItemsColumn.Key] = regItem.Key;
        // The key and value name are simply joined, e.g. Key "HKCU\Software\App" and Item "Last"
        // give "hkcu\software\applast".
        row[CleanerRegistryItemsColumn.EntryKey] = (regItem.Key + regItem.Item).ToLower();

        AddToScanResults(CleanerItemContent.Registry, row);
      }
      // ------- New DatabaseItem case -------
      else if (item is ICleanerDatabaseItem)
      {
        ICleanerDatabaseItem dbItem = (ICleanerDatabaseItem)item;
        Log.Verbose(LogModule.JunkScanner, "OnItemFound Privacy: " + item.RuleCategory + " " + item.RuleSubcategory + " " + dbItem.Database + " " + dbItem.Value);
        // The size defaults to 0 and is replaced only in the flag-4 case below.
        row[CleanerDatabaseItemsColumn.FileSize] = 0;
        if (dbItem.Flags == 4)
        {
          // Only in the flag-4 case is the item matched against FilesIs exclusions.
          if (Exclusions.Match(ExclusionType.FilesIs, CleanerItemHelper.GetLocation(dbItem)))
          {
            Log.Verbose(LogModule.JunkScanner, "OnItemFound Privacy: " + dbItem.Value + " is excluded");
            return;
          }
          try
          {
            // The database path is read as a file for its size. Any error, such as a missing file,
            // leaves the size at 0.
            row[CleanerDatabaseItemsColumn.FileSize] = new FileInfo(dbItem.Database).Length;
          }
          catch (Exception)
          {
          }
        }
        // Cookie entries are also matched, case-insensitively on the subcategory, against the
        // database-value exclusions.
        if (item.RuleSubcategory.Equals("STR_BROWSER_COOKIES", StringComparison.CurrentCultureIgnoreCase))
        {
          if (Exclusions.Match(ExclusionType.PrivacyDatabaseValueIs, CleanerItemHelper.GetLocation(dbItem)))
          {
            Log.Verbose(LogModule.JunkScanner, "OnItemFound Privacy: " + dbItem.Value + " is excluded");
            return;
          }
        }

        row[CleanerDatabaseItemsColumn.Database] = dbItem.Database;
        row[CleanerDatabaseItemsColumn.Format] = (int)dbItem.Format;
        row[CleanerDatabaseItemsColumn.Query] = dbItem.Query;
        row[CleanerDatabaseItemsColumn.Flags] = dbItem.Flags;
        row[CleanerDatabaseItemsColumn.Value] = dbItem.Value;
        // The database path plus query, lowercased, forms the entry key.
        row[CleanerDatabaseItemsColumn.EntryKey] = (dbItem.Database + dbItem.Query).ToLower();

        AddToScanResults(CleanerItemContent.Database, row);
      }
      else
      {
        // Items of any other type are logged and produce no row.
        Log.Error(LogModule.JunkScanner, "OnItemFound wrong item type: " + item.RuleCategory + " " + item.RuleSubcategory + " " + item.Content);
      }
    }

    #endregion (methods)
  }
}
