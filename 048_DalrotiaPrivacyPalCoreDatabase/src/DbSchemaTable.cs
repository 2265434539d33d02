/*
 * Describes the DbSchema table: a string Name column, an integer Version column and no primary
 * key. Module sets this table up before every other table.
 */
using System;
using System.Collections.Generic;

namespace Dalrotia.PrivacyPal.Core.Database
{
	public enum DbSchemaTableColumn
	{
		Name,
		Version
	}

	public class DbSchemaTable : IDatabaseTable
	{
		public const string Name = "DbSchema";

		public string GetName()
		{
			return DbSchemaTable.Name;
		}

        public int Version()
		{
			// Returns -1, unlike the positive versions of the other tables here.
			return -1;
		}

		public Dictionary<object, DatabaseDataType> Layout()
		{
			Dictionary<object, DatabaseDataType> tableLayout = new Dictionary<object, DatabaseDataType>
			{
				{DbSchemaTableColumn.Name, DatabaseDataType.String},
				{DbSchemaTableColumn.Version, DatabaseDataType.Integer},
			};

			return tableLayout;
		}

		public List<Tuple<string, List<string>>> Index()
		{
			return null;
		}

		public bool CanMigrate(int currentVersion)
		{
			return true;
		}
	}
}
