/*
 * Builds a map from each entity type exposed as a DbSet property on a DbContext type to its SQL
 * table name, and answers lookups from that map. Names come from TableAttribute as Schema.Name or
 * Name, otherwise from the class name.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations.Schema;
using System.Data.Entity;
using System.Linq;
using System.Reflection;

namespace Dalrotia.SystemSpeedup.Infrastructure.Domain
{
    internal class TableNamesProvider : ITableNamesProvider
    {
        private Dictionary<Type, string> m_tableNames;

        /// <summary>
        /// Obtains/creates a table name mapping for the given Context
        /// </summary>
        /// <param name="dbContextType">DbContext into its {get;set} table accessor</param>
        public TableNamesProvider(Type dbContextType)
        {
            m_tableNames = new Dictionary<Type, string>();
            // Only properties whose generic definition is exactly DbSet<> match. If two properties
            // share the same entity type, Add throws.
            foreach (var p in dbContextType.GetProperties(BindingFlags.Public | BindingFlags.Instance).Where(p => p.PropertyType.IsGenericType && typeof(DbSet<>).IsAssignableFrom(p.PropertyType.GetGenericTypeDefinition())))
            {
                Type tableClass = p.PropertyType.GetGenericArguments().ElementAt(0);
                var annotat = SqliteSupportExtensions.GetCustomAttribute<TableAttribute>(tableClass);
                if (annotat != null)
                {
                    if (annotat.Schema != null) { m_tableNames.Add(tableClass, annotat.Schema + "." + annotat.Name); }
                    else { m_tableNames.Add(tableClass, annotat.Name); }
                }
                else
                {
                    m_tableNames.Add(tableClass, tableClass.Name);
                }
            }
        }

        string ITableNamesProvider.GetTableName<Table>()
        {
            // An entity type that was not found as a DbSet property throws KeyNotFoundException.
            return m_tableNames[typeof(Table)];
        }
    }
}
