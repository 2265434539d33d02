/*
 * Describes the TracesBrowserSessionInput cleaner-result table: the base columns plus integer
 * Format and Attributes, Location, Query and Value strings, and a Flag boolean.
 */
using System;
using System.Collections.Generic;

namespace Dalrotia.PrivacyPal.Core.Database
{
	public class TracesBrowserSessionInputTable : CleanerResultTableBase
	{
		public override int Version()
		{
			return 1;
		}

		protected override void AddAdditionalTableColumns(ref Dictionary<object, DatabaseDataType> tableLayout)
		{
			// Attributes here is an Integer, unlike the Long Attributes of the cache table.
			Dictionary<object, DatabaseDataType> columns = new Dictionary<object, DatabaseDataType>
			{
				{TracesBrowserSessionInputTableColumn.Format, DatabaseDataType.Integer},
				{TracesBrowserSessionInputTableColumn.Location, DatabaseDataType.String},
				{TracesBrowserSessionInputTableColumn.Attributes, DatabaseDataType.Integer},
				{TracesBrowserSessionInputTableColumn.Query, DatabaseDataType.String},
				{TracesBrowserSessionInputTableColumn.Value, DatabaseDataType.String},
				{TracesBrowserSessionInputTableColumn.Flag, DatabaseDataType.Bool},
			};

			AddRange(tableLayout, columns);
		}
		
		/// <summary>
		/// The table is at version 1, with migration allowed from any version.
		/// </summary>
		public override bool CanMigrate(int currentVersion)
		{
			return true;
		}

		public const string Name = "TracesBrowserSessionInput";

		public override string GetName()
		{
			return TracesBrowserSessionInputTable.Name;
		}

		public override List<Tuple<string, List<string>>> Index()
		{
			return null;
		}
	}
}
