/*
 * Records registry scan results for the "Registry" category. The backend injected through Cleaner
 * reports items to OnNewItem, which accepts only ICleanerRegistryItem and skips entries whose
 * location matches an exclusion. Each remaining entry becomes a TableRowItem on the shared
 * ScanResults list and is counted without adding any size. OnQuerySubcategoryItem turns a stored
 * row back into a display record whose size is always 0.
 */
using Dalrotia.SystemSpeedup.Core.Common.Library;
using Dalrotia.SystemSpeedup.Core.Host.Database;
using Dalrotia.SystemSpeedup.Core.Host.Services.Utilities;
using Dalrotia.SystemSpeedup.Core.Services.Interface;
using Dalrotia.SystemSpeedup.Infrastructure.Database;
using Microsoft.Practices.Unity;
using System;
using SpeedupInterface;

namespace Dalrotia.SystemSpeedup.Core.Host.Services
{
    //! \brief RegistryScannerService2: ScannerServiceBase2 implementation for registry items
    public class RegistryScannerService2 : ScannerServiceBase2
    {
        /// <summary>
        /// Unity injects the ICleanerBackend registered as "Registry"; the property forwards to the
        /// base ScanBackend.
        /// </summary>
        [Dependency("Registry")]
        public ICleanerBackend Cleaner { get { return ScanBackend; } set { ScanBackend = value; } }

		/// <summary>
		/// ExclusionType is set once here to registry and is not changed anywhere in this class,
		/// unlike in the privacy scanner.
		/// </summary>
		public RegistryScannerService2()
        {
            Name              = "Registry";
            ExclusionType = ExclusionType.ET_REGISTRY;
            ScanResultsTableName    = "CleanerRegistryItems";
            IssueKey                = ScannerKeys.RegistryCleanerIssueScore;
            SizeKey                 = ScannerKeys.RegistryCleanerSizeScore;
            TimestampKey            = ScannerKeys.RegistryCleanerTimestamp;
        }
        public override ScannerSubcategoryItemData2 OnQuerySubcategoryItem(DatabaseBackendExecuteResultItem item)
        {
            // GetRegistryNameLocation supplies the name (Item1) and location (Item2); no size
            // column is read, because registry items are given size 0.
            Tuple<string, string> tuple = CleanerItemHelper.GetRegistryNameLocation(item);

            ScannerSubcategoryItemData2 result = new ScannerSubcategoryItemData2
			{
				Checked = TableHelper.ToBool(item["Checked"]),
				Id = TableHelper.ToInt(item["Id"]),
				Location = tuple.Item2,
				Name = tuple.Item1,
				Size = 0
			};

        	return result;
        }
        //! \brief onNewItem: Called for every new item detected in the scan
		//!  Item: item detected
		//!  Note: This function may be called concurrently
        public override void  OnNewItem(ICleanerItem item)
        {
            // Null items and items of any other kind go to the error branch, which logs them and
            // records nothing.
            if( null != item && item is ICleanerRegistryItem )
            {
                ICleanerRegistryItem registryItem = (ICleanerRegistryItem) item;

				//! Log new item
				Log.Verbose (LogModule.MODULE_REGISTRY_SCANNER, "OnNewItem Reg: " + item.RuleCategory + " " + item.RuleSubcategory + " " + registryItem.Path + " " + registryItem.Key);

				//! Skip item if excluded
				if(MatchExclusion(CleanerItemHelper.GetLocation(registryItem)) == true)
				{
					Log.Verbose (LogModule.MODULE_REGISTRY_SCANNER, "OnNewItem Reg: " + CleanerItemHelper.RootToString (registryItem.Root) + registryItem.Path + " is excluded");
					// Excluded entries return before a row is built, so they are neither stored
					// nor counted.
					return;
				}
				
				TableRowItem rowItem = new TableRowItem();
				
				rowItem[RegistryCleanerItemsTableColumn.CHECKED]                = true;
				rowItem[RegistryCleanerItemsTableColumn.RULE_CATEGORY]          = registryItem.RuleCategory;
				rowItem[RegistryCleanerItemsTableColumn.RULE_SUBCATEGORY]       = registryItem.RuleSubcategory;
				rowItem[RegistryCleanerItemsTableColumn.SIZE_SCORE]             = 0; // ! We don't know how bad size is until we know how much space we can save plus we use the size in size factor
				rowItem[RegistryCleanerItemsTableColumn.FILE_ATTRIBUTES]        = registryItem.Attributes;
				rowItem[RegistryCleanerItemsTableColumn.ITEM_NAME]              = registryItem.item;
				rowItem[RegistryCleanerItemsTableColumn.REG_KEY]                = registryItem.Key;
				rowItem[RegistryCleanerItemsTableColumn.REG_PATH]               = registryItem.Path;
				rowItem[RegistryCleanerItemsTableColumn.REG_REASON]             = (int)registryItem.Reason;
				rowItem[RegistryCleanerItemsTableColumn.REG_ROOT]               = (int)registryItem.Root;
				rowItem[RegistryCleanerItemsTableColumn.REG_VALUE]              = registryItem.Value;
				
				// The location joins root text, path, key and value with no separator; its
				// lowercased form becomes the filter text.
				string location         = CleanerItemHelper.RootToString(registryItem.Root) + registryItem.Path + registryItem.Key + registryItem.Value;
				
				rowItem[RegistryCleanerItemsTableColumn.FILTER_FILENAME]        = location.ToLower();
				
                // OnNewItem may run concurrently, so additions to the shared result list and
                // counters are serialised on the list itself.
                lock( ScanResults )
                {
                    ScanResults.Add(rowItem);

                    UpdateScoreCountersForDetectedItem(item);

                    ScanCurrentItemsCount++;
                    // Registry items raise ScanCurrentItemsCount but add 0 bytes to the size
                    // total.
                    ScanCurrentItemsSize            += 0L;
                }
            }
            else
            {
                if( item != null )
                {
                    Log.Error(LogModule.MODULE_REGISTRY_SCANNER, "OnNewItem wrong item type (non reg): " + item.RuleCategory + " " + item.RuleSubcategory + " " + item.Content);
                }
                else
                {
                    Log.Error(LogModule.MODULE_REGISTRY_SCANNER, "OnNewItem bad item");
                }
            }
            
            return;
        }
    }
}
