/*
 * Describes the TracesFileExclusions table, built directly on IDatabaseTable rather than the
 * cleaner-result base. It has an Id primary key, an integer TracesType, a FileName string and an
 * ExcludedAt time, at version 1.
 */
using System;
using System.Collections.Generic;

namespace Dalrotia.PrivacyPal.Core.Database
{
	public class TracesFileExclusions : IDatabaseTable
	{
		public const string Name = "TracesFileExclusions";

		public Dictionary<object, DatabaseDataType> Layout()
		{
			// ExcludedAt defaults to current_timestamp; when set through TableRowItem it is
			// written as UTC text.
			Dictionary<object, DatabaseDataType> table = new Dictionary<object, DatabaseDataType>
			{
				{TracesFileExclusionsColumn.Id, DatabaseDataType.PrimaryKey},
				{TracesFileExclusionsColumn.TracesType, DatabaseDataType.Integer},
				{TracesFileExclusionsColumn.FileName, DatabaseDataType.String},
				{TracesFileExclusionsColumn.ExcludedAt, DatabaseDataType.DateTime},
			};

			return table;
		}

		public string GetName()
		{
			return Name;
		}
	
		public int Version()
		{
			return 1;
		}

		public bool CanMigrate(int currentVersion)
		{
			return true;
		}

		public List<Tuple<string, List<string>>> Index()
		{
			return null;
		}
	}
}
