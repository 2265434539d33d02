/*
 * Describes the Statistics table, two string columns named Key and Value, at version 1 with
 * migration allowed from any version.
 */
using System;
using System.Collections.Generic;
using Dalrotia.Optimizer.Infrastructure.Database; // PrivacyPal's own copy of this library is missing: the Optimizer one (034) serves

namespace Dalrotia.PrivacyPal.Core.Database
{
	public enum StatisticsTableColumn
	{
		/// <summary>
		/// These enum names become the column names, matching the Key and Value names
		/// DbAccessHelper queries; numbers end up stored as text.
		/// </summary>
		Key,
		Value,
	}

	public class StatisticsTable : IDatabaseTable
	{
		public const string Name = "Statistics";

		public bool CanMigrate(int currentVersion)
		{
			return true;
		}

		public string GetName()
		{
			return StatisticsTable.Name;
		}

		public List<Tuple<string, List<string>>> Index()
		{
			return null;
		}

		public Dictionary<object, DatabaseDataType> Layout()
		{
			Dictionary<object, DatabaseDataType> table = new Dictionary<object, DatabaseDataType>
			{
				{StatisticsTableColumn.Key, DatabaseDataType.String},
				{StatisticsTableColumn.Value, DatabaseDataType.String},
			};

			return table;
		}

		public int Version()
		{
			return 1;
		}
	}
}
