/*
 * Describes the TracesBrowserHistory cleaner-result table, with the same added columns as the
 * cookies table: an integer Format, FileName, Path, Query and Value strings, a long Size and a
 * TreatAsFile flag. It is at version 2.
 */
using System;
using System.Collections.Generic;

namespace Dalrotia.PrivacyPal.Core.Database
{
	public class TracesBrowserHistoryTable : CleanerResultTableBase
	{
        public override int Version()
		{
			return 2;
		}

	    protected override void AddAdditionalTableColumns(ref Dictionary<object, DatabaseDataType> tableLayout)
		{
			// Size is a Long, so it maps to DECIMAL, defaulting to 0.
			Dictionary<object, DatabaseDataType> columns = new Dictionary<object, DatabaseDataType>
			{
				{TracesBrowserHistoryTableColumn.Format, DatabaseDataType.Integer},
				{TracesBrowserHistoryTableColumn.FileName, DatabaseDataType.String},
				{TracesBrowserHistoryTableColumn.Path, DatabaseDataType.String},
				{TracesBrowserHistoryTableColumn.Query, DatabaseDataType.String},
				{TracesBrowserHistoryTableColumn.Size, DatabaseDataType.Long},
				{TracesBrowserHistoryTableColumn.TreatAsFile, DatabaseDataType.Bool},
				{TracesBrowserHistoryTableColumn.Value, DatabaseDataType.String},
			};

			AddRange(tableLayout, columns);
		}

		public override bool CanMigrate(int currentVersion)
		{
            // Migration is refused only from version 1.
            if (currentVersion == 1)
			{
				return false;
			}

			return true;
		}

        public const string Name = "TracesBrowserHistory";

		public override string GetName()
		{
			return TracesBrowserHistoryTable.Name;
		}

		public override List<Tuple<string, List<string>>> Index()
		{
			return null;
		}
	}
}
