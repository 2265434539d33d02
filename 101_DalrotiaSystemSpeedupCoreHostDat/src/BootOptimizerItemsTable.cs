namespace Dalrotia.SystemSpeedup.Core.Host.Database
{
    using System;
    using System.Collections.Generic;

    using Dalrotia.SystemSpeedup.Infrastructure.Database;

    /// <summary>
    /// Table used to store the boot optimizer items
    /// </summary>
    public class BootOptimizerItemsTable : IDatabaseTable
    {
        /// <summary>
        /// Get the table name
        /// </summary>
        /// <returns>
        /// The name of the table.
        /// </returns>
        public string GetName()
        {
            // Changing this name points the code at a different table, and rows stored under the
            // old name are not read.
            return "BootOptimizerItems";
        }

        /// <summary>
        /// Get the table layout
        /// </summary>
        /// <returns>
        /// The columns and their data types.
        /// </returns>
        public Dictionary<object, DatabaseDataType> Layout()
        {
            // Keys are enum members, not strings. Dictionary.Add throws ArgumentException if a
            // column is listed twice, so each column may appear only once.
            var d = new Dictionary<object, DatabaseDataType>();
            d.Add(BootOptimizerItemsTableColumn.Id, DatabaseDataType.PrimaryKey);
            d.Add(BootOptimizerItemsTableColumn.Advice, DatabaseDataType.Integer);
            d.Add(BootOptimizerItemsTableColumn.Description, DatabaseDataType.String);
            d.Add(BootOptimizerItemsTableColumn.Flags, DatabaseDataType.Integer);
            d.Add(BootOptimizerItemsTableColumn.Location, DatabaseDataType.String);
            d.Add(BootOptimizerItemsTableColumn.Publisher, DatabaseDataType.String);
            d.Add(BootOptimizerItemsTableColumn.RegAttributes, DatabaseDataType.Integer);
            d.Add(BootOptimizerItemsTableColumn.RegItem, DatabaseDataType.String);
            d.Add(BootOptimizerItemsTableColumn.RegKey, DatabaseDataType.String);
            d.Add(BootOptimizerItemsTableColumn.RegPath, DatabaseDataType.String);
            d.Add(BootOptimizerItemsTableColumn.RegRoot, DatabaseDataType.Integer);
            d.Add(BootOptimizerItemsTableColumn.RegValue, DatabaseDataType.String);
            d.Add(BootOptimizerItemsTableColumn.Tag, DatabaseDataType.Integer);
            d.Add(BootOptimizerItemsTableColumn.Title, DatabaseDataType.String);
            d.Add(BootOptimizerItemsTableColumn.Type, DatabaseDataType.Integer);
            // GroupTitle is added before GroupId here, the reverse of their enum order. Any code
            // that relies on this dictionary's order gets this sequence, not the enum's.
            d.Add(BootOptimizerItemsTableColumn.GroupTitle, DatabaseDataType.String);
            d.Add(BootOptimizerItemsTableColumn.GroupId, DatabaseDataType.Integer);
            d.Add(BootOptimizerItemsTableColumn.New, DatabaseDataType.Bool);
            d.Add(BootOptimizerItemsTableColumn.User, DatabaseDataType.String);
            d.Add(BootOptimizerItemsTableColumn.Important, DatabaseDataType.Bool);
            return d;
        }

        /// <summary>
        /// Get the version of the table
        /// </summary>
        /// <returns>
        /// The version of the table
        /// </returns>
        public int Version()
        {
            // Bump this whenever Layout changes, so the stored table is recognised as older and
            // goes through CanMigrate.
            return 4;
        }

        /// <summary>
        /// Get the index for the table
        /// </summary>
        /// <returns>
        /// The index, if any.
        /// </returns>
        public List<Tuple<string, List<string>>> Index()
        {
            // Null means the table defines no index. Callers must accept null, not just an empty
            // list.
            return null;
        }

        /// <summary>
        /// Check to see if the table can be migrated
        /// </summary>
        /// <param name="currentVersion">
        /// The current version of the table
        /// </param>
        /// <returns>
        /// True if the migration is possible
        /// </returns>
        public bool CanMigrate(int currentVersion)
        {
            // Returns true for every currentVersion, so any earlier layout is accepted for
            // migration to the current version without a version check.
            return true;
        }
    }
}
