/*
 * Records privacy scan results, which come in three kinds: file, registry and database items.
 * OnNewItem first fills a TableRowItem with neutral defaults for every column, then overwrites the
 * columns that belong to the item's kind and checks exclusions. It then adds the row to the shared
 * ScanResults list and raises the count and size counters under a lock on that list. Exclusions
 * are loaded per kind, so when an item's kind differs from the current ExclusionType, the service
 * switches that field and reloads them before matching. OnQuerySubcategoryItem maps a stored row
 * back to a display record.
 */
using Dalrotia.SystemSpeedup.Core.Common.Library;
using Dalrotia.SystemSpeedup.Core.Host.Database;
using Dalrotia.SystemSpeedup.Core.Host.Services.Utilities;
using Dalrotia.SystemSpeedup.Core.Services.Interface;
using Dalrotia.SystemSpeedup.Infrastructure.Database;
using Microsoft.Practices.Unity;
using System;
using System.IO;
using SpeedupInterface;

namespace Dalrotia.SystemSpeedup.Core.Host.Services
{
	//! \brief PrivacyScannerService2: ScannerServiceBase2 implementation for privacy items
	public class PrivacyScannerService2 : ScannerServiceBase2
	{
		/// <summary>
		/// Unity injects the ICleanerBackend registered as "Privacy"; the property forwards to the
		/// base ScanBackend.
		/// </summary>
		[Dependency("Privacy")]
		public ICleanerBackend Cleaner { get { return ScanBackend; } set { ScanBackend = value; } }

		/// <summary>
		/// Guards three steps as one unit: switching the shared ExclusionType, calling
		/// LoadExclusions, and the MatchExclusion that follows. This stops one concurrent call from
		/// changing the exclusion kind between another call's reload and its match.
		/// </summary>
		private readonly object exclusionLock = new object();

		/// <summary>
		/// Starts with file exclusions, so the first file item matches without a reload.
		/// </summary>
		public PrivacyScannerService2()
		{
			Name = "Privacy";
			ExclusionType = ExclusionType.ET_FILE;
			ScanResultsTableName = "CleanerPrivacyItems";
			IssueKey = ScannerKeys.PrivacyCleanerIssueScore;
			SizeKey = ScannerKeys.PrivacyCleanerSizeScore;
			TimestampKey = ScannerKeys.PrivacyCleanerTimestamp;
		}
        public override ScannerSubcategoryItemData2 OnQuerySubcategoryItem(DatabaseBackendExecuteResultItem item)
        {
            // GetPrivacyNameLocation supplies the name (Item1) and location (Item2); the other
            // fields come straight from the Checked, Id and FileSize columns.
            Tuple<string, string> tuple = CleanerItemHelper.GetPrivacyNameLocation(item);
            ScannerSubcategoryItemData2 result = new ScannerSubcategoryItemData2();
            result.Checked = TableHelper.ToBool(item["Checked"]);
            result.Id = TableHelper.ToInt(item["Id"]);
            result.Location = tuple.Item2;
            result.Name = tuple.Item1;
            result.Size = TableHelper.ToLong(item["FileSize"]);

            return result;
        }
		//! \brief onNewItem: Called for every new item detected in the scan
		//!  Item: item detected
		//!  Note: This function may be called concurrently
		public override void OnNewItem(ICleanerItem item)
		{
			if (item != null)
			{
				// sizeAdd stays 0 unless the item is a file, or a database item with Flags 4; it
				// is the amount the size total grows by.
				long sizeAdd = 0L;
				TableRowItem rowItem = new TableRowItem();

				// Every column gets a default first, so whichever branch runs below, including
				// none, the row has a value for all columns; the branches only overwrite their own
				// columns.
				rowItem[PrivacyCleanerItemsTableColumn.CHECKED] = true;
				rowItem[PrivacyCleanerItemsTableColumn.RULE_CATEGORY] = item.RuleCategory;
				rowItem[PrivacyCleanerItemsTableColumn.RULE_SUBCATEGORY] = item.RuleSubcategory;
				rowItem[PrivacyCleanerItemsTableColumn.SIZE_SCORE] = 0;	// ! We don't know how bad size is until we know how much space we can save plus we use the size in size factor

				rowItem[PrivacyCleanerItemsTableColumn.CONTENT] = (int)item.Content;
				rowItem[PrivacyCleanerItemsTableColumn.FILE_ATTRIBUTES] = 0;
				rowItem[PrivacyCleanerItemsTableColumn.FILE_TIME_ACCESSED] = DateTime.Now;
				rowItem[PrivacyCleanerItemsTableColumn.FILE_TIME_CREATED] = DateTime.Now;
				rowItem[PrivacyCleanerItemsTableColumn.FILE_TIME_MODIFIED] = DateTime.Now;
				rowItem[PrivacyCleanerItemsTableColumn.FILENAME] = "";
				rowItem[PrivacyCleanerItemsTableColumn.SIZE] = 0;
				
				rowItem[PrivacyCleanerItemsTableColumn.ITEM_NAME] = "";
				rowItem[PrivacyCleanerItemsTableColumn.REG_KEY] = "";
				rowItem[PrivacyCleanerItemsTableColumn.REG_PATH] = "";
				rowItem[PrivacyCleanerItemsTableColumn.REG_REASON] = 0;
				rowItem[PrivacyCleanerItemsTableColumn.REG_ROOT] = 0;
				rowItem[PrivacyCleanerItemsTableColumn.REG_VALUE] = "";
				
				rowItem[PrivacyCleanerItemsTableColumn.DB_DATABASE] = "";
				rowItem[PrivacyCleanerItemsTableColumn.DB_FORMAT] = 0;
				rowItem[PrivacyCleanerItemsTableColumn.DB_QUERY] = "";

				rowItem[PrivacyCleanerItemsTableColumn.FLAGS] = 0;
				rowItem[PrivacyCleanerItemsTableColumn.FILTER_FILENAME] = "";

				if (item is ICleanerFileItem)
				{
					ICleanerFileItem fileItem = (ICleanerFileItem)item;
					Log.Verbose(LogModule.MODULE_PRIVACY_SCANNER, "OnNewItem File: " + item.RuleCategory + " " + item.RuleSubcategory + " " + fileItem.Filename);

					//! Skip item if excluded
					lock (exclusionLock)
					{
					// ExclusionType is shared by all item kinds, so a file arriving after a
					// registry or database item switches it back and reloads exclusions before
					// matching.
					if(ExclusionType != ExclusionType.ET_FILE)
					{
						ExclusionType = ExclusionType.ET_FILE;
						LoadExclusions();
					}
					if( MatchExclusion(CleanerItemHelper.GetLocation(fileItem)) == true )
					{
						Log.Verbose( LogModule.MODULE_PRIVACY_SCANNER, "OnNewItem File: " + fileItem.Filename + " is excluded" );
						// Returning from inside the lock releases it, and the row is then never
						// added or counted.
						return;
					}
					}

					rowItem[PrivacyCleanerItemsTableColumn.FILENAME] = fileItem.Filename;
					rowItem[PrivacyCleanerItemsTableColumn.SIZE] = fileItem.Size;

					rowItem[PrivacyCleanerItemsTableColumn.FILE_ATTRIBUTES] = fileItem.Attributes;
					rowItem[PrivacyCleanerItemsTableColumn.FILE_TIME_ACCESSED] = TimestampHelper.UnixTimestampToDateTime(fileItem.AccessedTime);
					rowItem[PrivacyCleanerItemsTableColumn.FILE_TIME_CREATED] = TimestampHelper.UnixTimestampToDateTime(fileItem.CreatedTime);
					rowItem[PrivacyCleanerItemsTableColumn.FILE_TIME_MODIFIED] = TimestampHelper.UnixTimestampToDateTime(fileItem.ModifiedTime);
					rowItem[PrivacyCleanerItemsTableColumn.FLAGS] = fileItem.Flags;

					rowItem[PrivacyCleanerItemsTableColumn.FILTER_FILENAME] = fileItem.Filename.ToLower();

					sizeAdd = fileItem.Size;
				}
				else if (item is ICleanerRegistryItem)
				{
					// Registry items get the same switch-and-reload, this time to registry
					// exclusions, before their location is matched.
					ICleanerRegistryItem registryItem = (ICleanerRegistryItem)item;
					Log.Verbose(LogModule.MODULE_PRIVACY_SCANNER, "OnNewItem Reg: " + item.RuleCategory + " " + item.RuleSubcategory + " " + registryItem.Path + " " + registryItem.Key);

					//! Skip item if excluded
					lock (exclusionLock)
					{
					if(ExclusionType != ExclusionType.ET_REGISTRY)
					{
						ExclusionType = ExclusionType.ET_REGISTRY;
						LoadExclusions();
					}
					if( MatchExclusion(CleanerItemHelper.GetLocation(registryItem)) == true )
					{
						Log.Verbose( LogModule.MODULE_PRIVACY_SCANNER, "OnNewItem Reg: " + CleanerItemHelper.RootToString(registryItem.Root) + registryItem.Path + " is excluded" );
						return;
					}
					}

					rowItem[PrivacyCleanerItemsTableColumn.FILE_ATTRIBUTES] = registryItem.Attributes;
					rowItem[PrivacyCleanerItemsTableColumn.ITEM_NAME] = registryItem.item;
					rowItem[PrivacyCleanerItemsTableColumn.REG_KEY] = registryItem.Key;
					rowItem[PrivacyCleanerItemsTableColumn.REG_PATH] = registryItem.Path;
					rowItem[PrivacyCleanerItemsTableColumn.REG_REASON] = (int)registryItem.Reason;
					rowItem[PrivacyCleanerItemsTableColumn.REG_ROOT] = (int)registryItem.Root;
					rowItem[PrivacyCleanerItemsTableColumn.REG_VALUE] = registryItem.Value;

					// The filter text joins root name, path, key and value with no separator,
					// lowercased.
					rowItem[PrivacyCleanerItemsTableColumn.FILTER_FILENAME] = (CleanerItemHelper.RootToString(registryItem.Root) + registryItem.Path + registryItem.Key + registryItem.Value).ToLower();
				}
				else if( item is ICleanerDatabaseItem )
				{
					ICleanerDatabaseItem databaseItem = (ICleanerDatabaseItem) item;
					Log.Verbose( LogModule.MODULE_PRIVACY_SCANNER, "OnNewItem Privacy: " + item.RuleCategory + " " + item.RuleSubcategory + " " + databaseItem.Database + " " + databaseItem.Value );

					//! Skip item if excluded
					if (databaseItem.RuleSubcategory.Equals("STR_BROWSER_COOKIES", StringComparison.CurrentCultureIgnoreCase))
					{
						// Only database items in the STR_BROWSER_COOKIES subcategory, compared
						// case-insensitively, are checked against entry exclusions; every other
						// database item is kept.
						lock (exclusionLock)
						{
						if (ExclusionType != ExclusionType.ET_ENTRY)
						{
							ExclusionType = ExclusionType.ET_ENTRY;
							LoadExclusions();
						}

						if (MatchExclusion(CleanerItemHelper.GetLocation(databaseItem)) == true)
						{
							Log.Verbose(LogModule.MODULE_PRIVACY_SCANNER, "OnNewItem Privacy: " + databaseItem.Value + " is excluded");
							return;
						}
						}
					}
					
					// When Flags equals 4, the item's size is the length of its database file,
					// read through FileInfo; any other Flags value leaves sizeAdd at 0.
					if( databaseItem.Flags == 4 )
					{
						sizeAdd = new FileInfo(databaseItem.Database).Length;
					}

					rowItem[PrivacyCleanerItemsTableColumn.DB_DATABASE] = databaseItem.Database;
					rowItem[PrivacyCleanerItemsTableColumn.DB_FORMAT] = (int)databaseItem.Format;
					rowItem[PrivacyCleanerItemsTableColumn.DB_QUERY] = databaseItem.Query;

					rowItem[PrivacyCleanerItemsTableColumn.FLAGS] = databaseItem.Flags;
					rowItem[PrivacyCleanerItemsTableColumn.REG_VALUE] = databaseItem.Value;
					// SIZE is written after sizeAdd is settled, so the column matches what the
					// size counter receives.
					rowItem[PrivacyCleanerItemsTableColumn.SIZE] = sizeAdd;

					// The filter text here is the database path followed by the query, lowercased.
					rowItem[PrivacyCleanerItemsTableColumn.FILTER_FILENAME] = (databaseItem.Database + databaseItem.Query).ToLower();
				}
				else
				{
					// An item of another kind is only logged; it then falls through, and its row
					// of defaults is still added and counted with size 0.
					Log.Error( LogModule.MODULE_PRIVACY_SCANNER, "OnNewItem wrong item type: " + item.RuleCategory + " " + item.RuleSubcategory + " " + item.Content );
				}

				// OnNewItem may run concurrently, so additions to the shared result list and
				// counters are serialised on the list itself.
				lock (ScanResults)
				{
					ScanResults.Add(rowItem);

					UpdateScoreCountersForDetectedItem(item);

					ScanCurrentItemsCount++;
					// sizeAdd is 0 for registry items, so they raise the count but not the size
					// total.
					ScanCurrentItemsSize += sizeAdd;
				}
			}
			else
			{
				Log.Error(LogModule.MODULE_PRIVACY_SCANNER, "OnNewItem bad item");
			}
			return;
		}
	}
}
