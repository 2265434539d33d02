/*
 * Scans registry items through a single backend and adds one registry row per kept item. Each item
 * passes the one-click mapping first and is then checked for its type. It is dropped if its
 * location matches a loaded or dynamic RegistryIs exclusion. Rows are added synchronously inside
 * the backend's callback, and items of other kinds are only logged.
 */
using Dalrotia.Optimizer.Common.Tools;
using Dalrotia.Optimizer.Core.Common.Library;
using Dalrotia.Optimizer.Core.Host.Database;
using Dalrotia.Optimizer.Core.Services.Interface;
using Microsoft.Practices.Unity;
using System;
using System.Collections.Generic;

namespace Dalrotia.Optimizer.Core.DeviceOptimization.Scanner
{
  // Observable scanner
  public class RegistryScanner : ScannerNativeBase
  {
    #region (constructors)

    public RegistryScanner()
      : base()
    {
      // Store cleaner name specific values
      CleanerName = CleanerName.Registry;
      // Registry entries are the only content kind this scanner reports.
      AddItemContent(CleanerItemContent.Registry, "CleanerRegistryItems");

      // License features
      AnalyseFeature = LicenseFeature.FeatureCleanRegistryQuick;
      AnalyseFullFeature = LicenseFeature.FeatureCleanRegistry;
    }

    #endregion (constructors)

    #region (methods)

    protected override void RegisterBackends(Dictionary<string, ICleanerBackend> backends)
    {
      // The backend is resolved and keyed by the cleaner's name.
      backends.Add(CleanerName.ToString(), Container.Resolve<ICleanerBackend>(CleanerName.ToString()));
    }

    /// <summary>
    /// load the exclusions for this scan type
    /// </summary>
    protected override void LoadExclusions()
    {
      // A failed load is logged and the scan goes on. base.LoadExclusions is skipped in that case.
      try
      {
        Exclusions.Load(ExclusionType.RegistryIs, SessionId);
        base.LoadExclusions();
      }
      catch (Exception e)
      {
        Log.Error(LogModule.DeviceOptimization, "Can't load exlusions " + ExclusionType.RegistryIs + ": " + e.Message);
      }
    }

    protected override void UnloadExclusions()
    {
      Exclusions.Unload(ExclusionType.RegistryIs);
    }

    protected override void OnItemFound(ICleanerItem item)
    {
      /* Note: the OnItemFound is called in the scan loop of
       * the cleaner backend. The thread loading the files waits
       * until this function returns and cannot stop until this
       * function have finished.
       */
      if (OneClickFixMapping != null && !OneClickFixMapping.MapItem(item))
      {
        // Here the mapping is applied before the type check, so non-registry items are also
        // offered to it.
        return;
      }

      if (item is ICleanerRegistryItem)
      {
        ICleanerRegistryItem regItem = (ICleanerRegistryItem)item;
        // The location computed here is what both exclusion sets are matched against.
        string location = Host.Services.Utilities.CleanerItemHelper.GetLocation(regItem);
        Log.Verbose(LogModule.JunkScanner, "OnItemFound Reg: " + item.RuleCategory + " " + item.RuleSubcategory + " " + regItem.Key + " " + regItem.Item);
        // A match in either the loaded or the dynamic exclusions skips the item without adding a
        // row.
        if (Exclusions.Match(ExclusionType.RegistryIs, location) || DynamicExclusions.Match(ExclusionType.RegistryIs, location))
        {
          Log.Verbose(LogModule.JunkScanner, "OnItemFound Reg: " + regItem.Key + " " + regItem.Item + " is excluded");
          return;
        }

        // Use datebase constant to access the columns
        // Fill script independend row item data
        TableRowItem row = new TableRowItem();
        row[CleanerRegistryItemsColumn.RuleCategory] = item.RuleCategory; // Category
        row[CleanerRegistryItemsColumn.RuleSubcategory] = item.RuleSubcategory; // Subcategory
        // The user's check is initialised to the rule's check; any nonzero Checked counts as true.
        row[CleanerRegistryItemsColumn.RuleChecked] = row[CleanerRegistryItemsColumn.UserChecked] = item.Checked != 0; // Check
        row[CleanerRegistryItemsColumn.Item] = regItem.Item;
        row[CleanerRegistryItemsColumn.Key] = regItem.Key;
        row[CleanerRegistryItemsColumn.Warning] = item.Warning; // Warning
        // The key and value name are joined and lowercased, e.g. "HKCU\Run" and "App" give
        // "hkcu\runapp".
        row[CleanerRegistryItemsColumn.EntryKey] = (regItem.Key + regItem.Item).ToLower();

        AddToScanResults(CleanerItemContent.Registry, row);
      }
      else
      {
        // Wrong item types are logged as errors and ignored.
        Log.Error(LogModule.JunkScanner, "OnItemFound wrong item type (non reg): " + item.RuleCategory + " " + item.RuleSubcategory + " " + item.Content);
      }
    }

    #endregion (methods)
  }
}
