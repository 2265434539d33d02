/*
 * Describes the TracesChatLogs cleaner-result table: the base columns plus five string columns,
 * Path, FileName, DisplayName, Type and Query.
 */
using System;
using System.Collections.Generic;

namespace Dalrotia.PrivacyPal.Core.Database
{
	public class TracesChatLogsTable : CleanerResultTableBase
	{
		protected override void AddAdditionalTableColumns(ref Dictionary<object, DatabaseDataType> tableLayout)
		{
			// All added columns are strings, so each defaults to the empty string.
			Dictionary<object, DatabaseDataType> columns = new Dictionary<object, DatabaseDataType>
			{
				{TracesChatLogsTableColumn.Path, DatabaseDataType.String},
				{TracesChatLogsTableColumn.FileName, DatabaseDataType.String},
				{TracesChatLogsTableColumn.DisplayName, DatabaseDataType.String},
				{TracesChatLogsTableColumn.Type, DatabaseDataType.String},
				{TracesChatLogsTableColumn.Query, DatabaseDataType.String},
			};

			AddRange(tableLayout, columns);
		}

		/// <summary>
		/// Migration is allowed from any version; the table is at version 1.
		/// </summary>
		public override bool CanMigrate(int currentVersion)
		{
			return true;
		}

        public const string Name = "TracesChatLogs";

		public override string GetName()
		{
			return TracesChatLogsTable.Name;
		}

		public override List<Tuple<string, List<string>>> Index()
		{
			return null;
		}

		public override int Version()
		{
			return 1;
		}
	}
}
