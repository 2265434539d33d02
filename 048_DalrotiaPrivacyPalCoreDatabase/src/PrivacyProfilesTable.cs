/*
 * Describes the PrivacyProfiles table: integer RuleId and SubHash columns and string Initial and
 * Custom columns. Unlike the cleaner-result tables, it has no primary key column. It is declared
 * at version 2 and refuses migration from every version.
 */
using System;
using System.Collections.Generic;

namespace Dalrotia.PrivacyPal.Core.Database
{
	public enum PrivacyProfilesTableColumn
	{
		RuleId, 
		SubHash,
		Initial,
		Custom
	}

	public class PrivacyProfilesTable : IDatabaseTable
	{
		public const string Name = "PrivacyProfiles";

		public Dictionary<object, DatabaseDataType> Layout()
		{
			Dictionary<object, DatabaseDataType> table = new Dictionary<object, DatabaseDataType>
			{
				{PrivacyProfilesTableColumn.RuleId, DatabaseDataType.Integer},
				{PrivacyProfilesTableColumn.SubHash, DatabaseDataType.Integer},
				{PrivacyProfilesTableColumn.Initial, DatabaseDataType.String},
				{PrivacyProfilesTableColumn.Custom, DatabaseDataType.String},
			};

			return table;
		}
	
		/// <summary>
		/// Adds each source item to target in order; a null argument throws ArgumentNullException
		/// before anything is added.
		/// </summary>
		protected void AddRange<T>(ICollection<T> target, IEnumerable<T> source)
		{
			if (target == null) throw new ArgumentNullException("Invalid target");
			if (source == null) throw new ArgumentNullException("Invalid source");

			foreach (var item in source)
			{
				target.Add(item);
			}
		}
	
		public int Version()
		{
			return 2;
		}

		public bool CanMigrate(int currentVersion)
		{
			return false;
		}

		public string GetName()
		{
			return PrivacyProfilesTable.Name;
		}

		public List<Tuple<string, List<string>>> Index()
		{
			return null;
		}
	}
}
