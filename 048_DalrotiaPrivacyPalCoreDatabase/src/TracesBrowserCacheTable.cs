/*
 * Describes the TracesBrowserCache cleaner-result table. It adds FileName and Path strings, long
 * Attributes and Size, and Created, Modified and Accessed DateTime columns to the base columns. A
 * KeepNotExisting flag completes it.
 */
using System;
using System.Collections.Generic;

namespace Dalrotia.PrivacyPal.Core.Database
{
	public class TracesBrowserCacheTable : CleanerResultTableBase
	{
		public const string Name = "TracesBrowserCache";

		public override int Version()
		{
			return 2;
		}

		protected override void AddAdditionalTableColumns(ref Dictionary<object, DatabaseDataType> tableLayout)
		{
			// Per TableHelper, the Long columns become DECIMAL defaulting to 0, and the DateTime
			// columns default to current_timestamp.
			Dictionary<object, DatabaseDataType> columns = new Dictionary<object, DatabaseDataType>
			{
				{TracesBrowserCacheTableColumn.FileName, DatabaseDataType.String},
				{TracesBrowserCacheTableColumn.Path, DatabaseDataType.String},
				{TracesBrowserCacheTableColumn.Attributes, DatabaseDataType.Long},
				{TracesBrowserCacheTableColumn.Size, DatabaseDataType.Long},
				{TracesBrowserCacheTableColumn.Created, DatabaseDataType.DateTime},
				{TracesBrowserCacheTableColumn.Modified, DatabaseDataType.DateTime},
				{TracesBrowserCacheTableColumn.Accessed, DatabaseDataType.DateTime},
				{TracesBrowserCacheTableColumn.KeepNotExisting, DatabaseDataType.Bool},
			};

			AddRange(tableLayout, columns);
		}

		public override bool CanMigrate(int currentVersion)
		{
			// The table is at version 2 and refuses migration only from version 1.
			if (currentVersion == 1)
			{
				return false;
			}
			return true;
		}
		
		public override string GetName()
		{
			return TracesBrowserCacheTable.Name;
		}
	
		public override List<Tuple<string, List<string>>> Index()
		{
			return null;
		}
	}
}
