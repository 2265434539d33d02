/*
 * Describes the TracesBrowserCookies cleaner-result table: the base columns plus an integer
 * Format, FileName, Path, Query and Value strings, a long Size and a TreatAsFile flag. It is at
 * version 2.
 */
using System;
using System.Collections.Generic;

namespace Dalrotia.PrivacyPal.Core.Database
{
	public class TracesBrowserCookiesTable : CleanerResultTableBase
	{
        public override int Version()
		{
			return 2;
		}

	    protected override void AddAdditionalTableColumns(ref Dictionary<object, DatabaseDataType> tableLayout)
		{
			// TreatAsFile is a Bool, stored as "1" or "0" and defaulting to 1.
			Dictionary<object, DatabaseDataType> columns = new Dictionary<object, DatabaseDataType>
			{
				{TracesBrowserCookiesTableColumn.Format, DatabaseDataType.Integer},
				{TracesBrowserCookiesTableColumn.FileName, DatabaseDataType.String},
				{TracesBrowserCookiesTableColumn.Path, DatabaseDataType.String},
				{TracesBrowserCookiesTableColumn.Query, DatabaseDataType.String},
				{TracesBrowserCookiesTableColumn.Size, DatabaseDataType.Long},
				{TracesBrowserCookiesTableColumn.TreatAsFile, DatabaseDataType.Bool},
				{TracesBrowserCookiesTableColumn.Value, DatabaseDataType.String},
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

        public const string Name = "TracesBrowserCookies";

		public override string GetName()
		{
			return TracesBrowserCookiesTable.Name;
		}

		public override List<Tuple<string, List<string>>> Index()
		{
			return null;
		}
	}
}
