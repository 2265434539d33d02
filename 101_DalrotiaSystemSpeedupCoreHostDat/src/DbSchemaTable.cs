/*
 * Defines the DbSchema bookkeeping table, which holds one Name/Version row per managed table. Its
 * Version of -1 stops TableCreator from inserting a schema row for DbSchema itself. Module sets
 * this table up first because every later table creation inserts its version row here.
 */
using System;
using System.Collections.Generic;

namespace Dalrotia.SystemSpeedup.Core.Host.Database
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
            return Name;
        }

        public int Version()
        {
            return -1;
        }

        public Dictionary<object, DatabaseDataType> Layout()
        {
            return new Dictionary<object, DatabaseDataType>
            {
                {DbSchemaTableColumn.Name, DatabaseDataType.String},
                {DbSchemaTableColumn.Version, DatabaseDataType.Integer}
            };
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
