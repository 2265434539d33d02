/*
 * Gives cleaner-result tables a shared layout. Layout starts every table with four base columns:
 * an Id primary key, Checked and DefaultValue booleans, and a Category string. It then calls the
 * subclass hook AddAdditionalTableColumns to append that table's own columns. Subclasses supply
 * the name, version, migration rule and index, and use AddRange to merge their column dictionary
 * into the layout.
 */
using System;
using System.Collections.Generic;
using Dalrotia.Optimizer.Infrastructure.Database; // PrivacyPal's own copy of this library is missing: the Optimizer one (034) serves

namespace Dalrotia.PrivacyPal.Core.Database
{
	public enum CleanerResultTableBaseColumn
	{
		Id,
		Checked,
		DefaultValue,
		Category
	}

	public abstract class CleanerResultTableBase : IDatabaseTable
	{
		public abstract bool CanMigrate(int currentVersion);

		public abstract string GetName();

		public abstract List<Tuple<string, List<string>>> Index();

        public abstract int Version();

	    protected abstract void AddAdditionalTableColumns(ref Dictionary<object, DatabaseDataType> tableLayout);
		
		public Dictionary<object, DatabaseDataType> Layout()
		{
			Dictionary<object, DatabaseDataType> tableLayout = new Dictionary<object, DatabaseDataType>
			{
				{CleanerResultTableBaseColumn.Id, DatabaseDataType.PrimaryKey},
				{CleanerResultTableBaseColumn.Checked, DatabaseDataType.Bool},
				{CleanerResultTableBaseColumn.DefaultValue, DatabaseDataType.Bool},
				{CleanerResultTableBaseColumn.Category, DatabaseDataType.String},
			};

		    // The hook runs after the base columns exist, so a subclass key equal to a base key
		    // makes Dictionary.Add throw.
		    this.AddAdditionalTableColumns(ref tableLayout);

		    return tableLayout;
		}

		protected void AddRange<T>(ICollection<T> target, IEnumerable<T> source)
		{
			if (target == null) throw new ArgumentNullException("Invalid target");
			if (source == null) throw new ArgumentNullException("Invalid source");

			foreach (var item in source)
			{
				target.Add(item);
			}
		}
	}
}
