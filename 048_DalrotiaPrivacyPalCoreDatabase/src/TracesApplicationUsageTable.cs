/*
 * Describes the TracesApplicationUsage cleaner-result table: the four base columns plus integer
 * Format and Scanner columns and string Location and Value columns.
 */
using System;
using System.Collections.Generic;

namespace Dalrotia.PrivacyPal.Core.Database
{
	public class TracesApplicationUsageTable : CleanerResultTableBase
	{
		public override int Version()
		{
			return 3;
		}

		protected override void AddAdditionalTableColumns(ref Dictionary<object, DatabaseDataType> tableLayout)
		{
            Dictionary<object, DatabaseDataType> columns = new Dictionary<object, DatabaseDataType>
			{
			    {TracesApplicationUsageTableColumn.Format, DatabaseDataType.Integer},
				{TracesApplicationUsageTableColumn.Location, DatabaseDataType.String},
				{TracesApplicationUsageTableColumn.Value, DatabaseDataType.String},
                {TracesApplicationUsageTableColumn.Scanner, DatabaseDataType.Integer}
			};

			AddRange(tableLayout, columns);
		}

		public override bool CanMigrate(int currentVersion)
		{
			// The table is at version 3 and refuses migration only from version 1, so a version 2
			// table may migrate.
			if (currentVersion == 1)
			{
				return false;
			}
			return true;
		}

		public const string Name = "TracesApplicationUsage";

		public override string GetName()
		{
			return TracesApplicationUsageTable.Name;
		}

		public override List<Tuple<string, List<string>>> Index()
		{
			return null;
		}
	}
}
