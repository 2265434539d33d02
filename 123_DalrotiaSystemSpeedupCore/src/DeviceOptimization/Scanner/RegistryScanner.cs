/*
 * Turns registry cleaner items into rows of the registry table for the scan results. The
 * constructor sets the Registry cleaner identity, its table and its license features.
 * RegisterBackends resolves one backend named by the cleaner name's string form, used both as the
 * dictionary key and as the container name. OnItemFound passes each item through the optional
 * one-click mapping and checks its type. It drops items whose location matches the loaded static
 * or dynamic Registry exclusions before adding a row.
 */
using System;
using System.Collections.Generic;
using Dalrotia.SystemSpeedup.Core.Common.Library;
using Dalrotia.SystemSpeedup.Core.Host.Database;
using Dalrotia.SystemSpeedup.Core.Host.Services.Utilities;
using Dalrotia.SystemSpeedup.Core.Services.Interface;
using Dalrotia.Optimizer.Common.Tools;
using Microsoft.Practices.Unity;

namespace Dalrotia.SystemSpeedup.Core.DeviceOptimization.Scanner
{
    public class RegistryScanner : ScannerNativeBase
    {
        public RegistryScanner()
        {
            CleanerName = CleanerName.Registry;
            AddItemContent(CleanerItemContent.Registry, "CleanerRegistryItems");
            AnalyseFeature = LicenseFeature.RegistryCleanerAnalyse;
            AnalyseFullFeature = LicenseFeature.RegistryCleanerAnalyseFull;
        }

        protected override void RegisterBackends(Dictionary<String, ICleanerBackend> backends)
        {
            backends.Add(CleanerName.ToString(), Container.Resolve<ICleanerBackend>(CleanerName.ToString()));
        }

        protected override bool IsScannerModeSupported(MasterScannerMode mode)
        {
            // Every master scanner mode is accepted.
            return true;
        }

        protected override void LoadExclusions()
        {
            // A failure while loading the Registry exclusions also skips the base exclusions; it
            // is logged and not rethrown.
            try
            {
                Exclusions.Load(ExclusionType.Registry, SessionId);
                base.LoadExclusions();
            }
            catch (Exception e)
            {
                Log.Error(LogModules, "Can't load exlusions " + ExclusionType.Registry + ": " + e.Message);
            }
        }

        protected override void UnloadExclusions()
        {
            Exclusions.Unload(ExclusionType.Registry);
        }

        protected override void OnItemFound(ICleanerItem item)
        {
            // Unlike the recycle-bin scanner, the mapping check runs before the type check, so a
            // rejected item of any type returns silently without the wrong-type error.
            if (OneClickFixMapping != null)
            {
                if (!OneClickFixMapping.MapItem(item))
                {
                    return;
                }
            }
            if (item is ICleanerRegistryItem)
            {
                var regItem = (ICleanerRegistryItem)item;
                var location = CleanerItemHelper.GetLocation(regItem);
                Log.Verbose(LogModule.DeviceOptimization, "OnItemFound Reg: " +
                    item.RuleCategory + " " + item.RuleSubcategory + " " + regItem.Key + " " + regItem.Item);

                if (Exclusions.Match(ExclusionType.Registry, location) ||
                    DynamicExclusions.Match(ExclusionType.Registry, location))
                {
                    Log.Verbose(LogModule.DeviceOptimization, "OnItemFound Reg: " + regItem.Key + " " + regItem.Item + " is excluded");
                    return;
                }

                var resItem = new ScannerTableRowItem(CleanerItemContent.Registry);
                resItem[CleanerRegistryItemsColumn.RuleCategory] = regItem.RuleCategory;
                resItem[CleanerRegistryItemsColumn.RuleSubcategory] = regItem.RuleSubcategory;
                // The rule flag and the user flag both start from the rule's Checked value.
                resItem[CleanerRegistryItemsColumn.RuleChecked] = resItem[CleanerRegistryItemsColumn.UserChecked] = regItem.Checked != 0;
                resItem[CleanerRegistryItemsColumn.Item] = regItem.Item;
                resItem[CleanerRegistryItemsColumn.Key] = regItem.Key;
                resItem[CleanerRegistryItemsColumn.Warning] = regItem.Warning;
                // EntryKey joins key and item with no separator and lower-cases the result, e.g.
                // key "K" and item "V" give "kv".
                resItem[CleanerRegistryItemsColumn.EntryKey] = (regItem.Key + regItem.Item).ToLower();
                AddToScanResults(CleanerItemContent.Registry, resItem);
                return;
            }
            // Reached only by items that are not registry items; they are logged and not added.
            Log.Error(LogModule.DeviceOptimization, "OnItemFound wrong item type (non reg): " +
                    item.RuleCategory + " " + item.RuleSubcategory + " " + item.Content.ToString());
        }
    }
}
