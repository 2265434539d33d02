/*
 * Collects junk-file scan results for the "Junk" category. The backend injected through Cleaner
 * reports detected items to OnNewItem, which drops non-file and excluded items and turns each
 * remaining file into a TableRowItem. That row is added to the shared ScanResults list, and the
 * item count, total size and score counters are raised, all under a lock on that list.
 * OnQuerySubcategoryItem works the other way, turning a stored database row back into the display
 * record for one item.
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
    //! \brief JunkScannerService2: ScannerServiceBase2 implementation for junk file items
    public class JunkScannerService2 : ScannerServiceBase2
    {
        /// <summary>
        /// Unity fills this property with the ICleanerBackend registered under the name "Junk"; the
        /// getter and setter only forward to the base ScanBackend, so the scan backend is the
        /// injected instance.
        /// </summary>
        [Dependency("Junk")]
        public ICleanerBackend Cleaner { get { return ScanBackend; } set { ScanBackend = value; } }

		/// <summary>
		/// Sets the settings the base class works with: file-based exclusions, the CleanerJunkItems
		/// results table, and the keys for issue score, size score and timestamp.
		/// </summary>
		public JunkScannerService2()
        {
            Name                    = "Junk";
            ExclusionType           = ExclusionType.ET_FILE;
            ScanResultsTableName    = "CleanerJunkItems";
            IssueKey                = ScannerKeys.JunkCleanerIssueScore;
            SizeKey                 = ScannerKeys.JunkCleanerSizeScore;
            TimestampKey            = ScannerKeys.JunkCleanerTimestamp;
        }
        //! \brief onNewItem: Called for every new item detected in the scan
        //!  Item: item detected
        //!  Note: This function may be called concurrently
        public override void OnNewItem(ICleanerItem item)
        {
            // Null items and items of any other kind go to the error branch below, so nothing is
            // stored or counted for them.
            if( null != item && item is ICleanerFileItem )
            {
                ICleanerFileItem fileItem = (ICleanerFileItem) item;
                Log.Verbose(LogModule.MODULE_SCANNER, "OnNewItem File: " + item.RuleCategory + " " + item.RuleSubcategory + " " + fileItem.Filename);

				//! Skip item if excluded
				if(MatchExclusion(CleanerItemHelper.GetLocation(fileItem)) == true)
				{
					// Returning here, before the row is built or the lock is taken, keeps excluded
					// files out of ScanResults and out of every counter.
					Log.Verbose(LogModule.MODULE_SCANNER, "OnNewItem File: " + fileItem.Filename + " is excluded");
					return;
				}

                TableRowItem rowItem = new TableRowItem();

                rowItem[JunkCleanerItemsTableColumn.CHECKED]                = true;
                rowItem[JunkCleanerItemsTableColumn.RULE_CATEGORY]          = fileItem.RuleCategory;
                rowItem[JunkCleanerItemsTableColumn.RULE_SUBCATEGORY]       = fileItem.RuleSubcategory;
                rowItem[JunkCleanerItemsTableColumn.SIZE_SCORE]             = 0;	// ! We don't know how bad size is until we know how much space we can save plus we use the size in size factor
                
				rowItem[JunkCleanerItemsTableColumn.FILENAME]               = fileItem.Filename;
                rowItem[JunkCleanerItemsTableColumn.SIZE]                   = fileItem.Size;
				
                rowItem[JunkCleanerItemsTableColumn.FILE_ATTRIBUTES]        = fileItem.Attributes;
                // The backend supplies times as Unix timestamps; each is converted to DateTime for
                // its table column.
                rowItem[JunkCleanerItemsTableColumn.FILE_TIME_ACCESSED]     = TimestampHelper.UnixTimestampToDateTime(fileItem.AccessedTime);
                rowItem[JunkCleanerItemsTableColumn.FILE_TIME_CREATED]      = TimestampHelper.UnixTimestampToDateTime(fileItem.CreatedTime);
                rowItem[JunkCleanerItemsTableColumn.FILE_TIME_MODIFIED]     = TimestampHelper.UnixTimestampToDateTime(fileItem.ModifiedTime);
                rowItem[JunkCleanerItemsTableColumn.FLAGS]                  = fileItem.Flags;
				
                // A lowercased copy of the filename is kept for filtering; ToLower uses the
                // current culture.
                rowItem[JunkCleanerItemsTableColumn.FILTER_FILENAME]        = fileItem.Filename.ToLower();

                // OnNewItem may run concurrently, so additions to the shared result list and
                // counters are serialised on the list itself.
                lock( ScanResults )
                {
                    ScanResults.Add(rowItem);

                    UpdateScoreCountersForDetectedItem(item);

                    ScanCurrentItemsCount++;
                    // The size total grows by each file's byte size, so two files of 100 and 250
                    // bytes raise it by 350.
                    ScanCurrentItemsSize += fileItem.Size;
                }
            }
            else
            {
                if( item != null )
                {
                    Log.Error(LogModule.MODULE_SCANNER, "OnNewItem wrong item type (non file): " + item.RuleCategory + " " + item.RuleSubcategory + " " + item.Content);
                }
                else
                {
                    Log.Error(LogModule.MODULE_SCANNER, "OnNewItem bad item");
                }
            }
            return;
        }
        /// <summary>
        /// Rebuilds the display record for one stored row: GetFileNameLocation supplies the name
        /// (Item1) and location (Item2), and the Checked, Id and FileSize columns are converted
        /// through TableHelper.
        /// </summary>
        public override ScannerSubcategoryItemData2 OnQuerySubcategoryItem(DatabaseBackendExecuteResultItem item)
        {
            Tuple<string, string> tuple = CleanerItemHelper.GetFileNameLocation(item);

            ScannerSubcategoryItemData2 result = new ScannerSubcategoryItemData2
			{
				Checked = TableHelper.ToBool(item["Checked"]),
				Id = TableHelper.ToInt(item["Id"]),
				Location = tuple.Item2,
				Name = tuple.Item1,
				Size = TableHelper.ToLong(item["FileSize"])
			};

        	return result;
        }            
    }
}
