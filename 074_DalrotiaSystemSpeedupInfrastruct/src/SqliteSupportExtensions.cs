using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.Entity;
using System.Data.Entity.Core.EntityClient;
using System.Data.SQLite;
using System.Data.SqlClient;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using System.Data.SqlTypes;

namespace Dalrotia.SystemSpeedup.Infrastructure.Domain
{
    /// <summary>
    /// Static helpers that build SQL from entity classes by reflection, using TableAttribute,
    /// ColumnAttribute and KeyAttribute to pick table names, column names and primary keys.
    /// </summary>
    public static class SqliteSupportExtensions
    {
        // Store the db specific mapping
        static Dictionary<Type, string> m_sqliteTypeMapping;

        // Cache the properties of given entities.
        static Dictionary<Type, PropertyInfo[]> m_entityProperties;

        /// <summary>
        /// Fills both static dictionaries once per AppDomain. Neither dictionary is locked, so
        /// concurrent first use of getEntityProperties can race on the cache.
        /// </summary>
        static SqliteSupportExtensions()
        {
            m_sqliteTypeMapping = new Dictionary<Type, string>();
            m_entityProperties = new Dictionary<Type, PropertyInfo[]>();
            // s.a. http://www.sqlite.org/datatype3.html
            addMapping<int>("INT");
            addMapping<string>("NVARCHAR");
            addMapping<decimal>("DECIMAL");
            addMapping<DateTime>("DATETIME");
            addMapping<TimeSpan>("TIME");
            addMapping<object>("RAW");
            addMapping<bool>("BOOL");
            addMapping<byte[]>("BLOB");
        }

        #region 1.1. Common Operations

        /// <summary>
        /// Create a Table according to the Mapping-Type of a provided Class.
        /// Note: The Class should have additional DataAnnotations (for Table Name, Keys, ...)
        /// </summary>
        /// <typeparam name="T">(generic) Class-of-Interest that defines a Table</typeparam>
        /// <param name="cmd">common SQLite-Command</param>
        /// <param name="tableName">Specific name for the given Table (optional)</param>
        public static void CreateTable<T>(this SQLiteCommand cmd, string tableName = null) where T : class, new()
        {
            StringBuilder keySql = null, createSql = new StringBuilder("create table ");

            if (tableName != null) { createSql.Append(tableName); } else { createSql.Append(getTableName<T>()); }
            createSql.Append("(");
            // Only string, value-type and array properties become columns. Other reference-type
            // properties that survive getEntityProperties are skipped.
            foreach (var pi in getEntityProperties<T>().Where(p => p.PropertyType == typeof(string) || p.PropertyType.IsValueType || p.PropertyType.IsArray))
            {
                try
                {
                    // For int? the lookup uses int, so the column gets the same SQL type as the
                    // non-nullable property. Nullability comes only from the key constraint.
                    if (pi.isNullableType()) { var subType = Nullable.GetUnderlyingType(pi.PropertyType); createSql.Append("[" + pi.getColumnName() + "]" + " " + m_sqliteTypeMapping[subType]); }
                    else { createSql.Append("[" + pi.getColumnName() + "]" + " " + m_sqliteTypeMapping[pi.PropertyType]); }

                    var attr = pi.GetCustomAttribute(typeof(KeyAttribute), false);
                    if (attr != null)
                    {
                        // The builder is created lazily, so a null keySql later means the class
                        // has no [Key] property at all.
                        if (keySql == null) { keySql = new StringBuilder(" PRIMARY KEY( "); }
                        keySql.Append(pi.getColumnName() + ",");
                        // Key columns get NOT NULL with ABORT on conflict. A null in a key column
                        // then fails the statement instead of being stored.
                        createSql.Append(" NOT NULL ON CONFLICT ABORT");
                    }

                    createSql.Append(",");
                }
                catch (Exception) { throw; }
            }

            // Every column fragment ends with a comma. With keys, the last comma of the key list
            // closes both lists. For example "(A INT,B INT, PRIMARY KEY( A," becomes "... PRIMARY
            // KEY( A))".
            if (keySql != null)
            {
                keySql.Replace(",", "))", keySql.Length - 1, 1);
                createSql.Append(keySql);
            }
            else
            {
                // Without keys, the trailing comma after the last column becomes the closing
                // parenthesis. If no column qualified, this replaces the opening "(" and the SQL
                // fails.
                createSql.Replace(",", ")", createSql.Length - 1, 1);
            }

            cmd.CommandText = createSql.ToString();
            try { cmd.ExecuteNonQuery(); } catch (SQLiteException) { throw; }
        }

        /// <summary>
        /// Explicit (dynamic) CreateTable command
        /// </summary>
        /// <param name="cmd">common SQLite-Command</param>
        /// <param name="tableType">Specific type decides, which table should be created</param>
        public static void CreateTable(this SQLiteCommand cmd, Type tableType)
        {
            // The lookup by (SQLiteCommand, string) only matches the generic overload. The
            // tableType must be a class with a public parameterless constructor, or
            // MakeGenericMethod throws.
            MethodInfo createTableMethod = typeof(SqliteSupportExtensions).GetMethod("CreateTable", new Type[] { typeof(SQLiteCommand), typeof(string) });
            MethodInfo createTableMethodGeneric = createTableMethod.MakeGenericMethod(tableType);
            // A null table name means the name comes from TableAttribute or the class name. Errors
            // from the statement arrive wrapped in TargetInvocationException.
            createTableMethodGeneric.Invoke(null, new object[] { cmd, null });
        }

        /// <summary>
        /// Drop a Table according to the Mapping-Type of a provided Class.
        /// Note: The Class should have additional DataAnnotations (for Table Name, ...)
        /// </summary>
        /// <typeparam name="T">(generic) Class-of-Interest that define a Table</typeparam>
        /// <param name="cmd">common SQLite-Command</param>
        public static void DropTable<T>(this SQLiteCommand cmd) where T : class, new()
        {
            // The table name is not quoted here, so a "Schema.Name" from getTableName is sent as
            // written.
            cmd.CommandText = string.Join(" ", "Drop Table", getTableName<T>());
            cmd.ExecuteNonQuery();
        }

        /// <summary>
        /// Explicit (dynamic) DropTable command
        /// </summary>
        /// <param name="cmd">common SQLite-Command</param>
        /// <param name="tableType">Specific type decides, which table should be droped</param>
        public static void DropTable(this SQLiteCommand cmd, Type tableType)
        {
            // This resolves the generic DropTable because the other overload also takes a Type.
            MethodInfo createTableMethod = typeof(SqliteSupportExtensions).GetMethod("DropTable", new Type[] { typeof(SQLiteCommand) });
            MethodInfo createTableMethodGeneric = createTableMethod.MakeGenericMethod(tableType);
            createTableMethodGeneric.Invoke(null, new object[] { cmd });
        }

        /// <summary>
        /// Clear a Table according to the Mapping-Type of a provided Class.
        /// Note: The Class should have additional DataAnnotations (for Table Name, ...)
        /// </summary>
        /// <typeparam name="T">(generic) Class-of-Interest that define a Table</typeparam>
        /// <param name="cmd">common SQLite-Command</param>
        public static void ClearTable<T>(this SQLiteCommand cmd) where T : class, new()
        {
            // This deletes all rows but keeps the table and its schema.
            cmd.CommandText = string.Join(" ", "Delete From", getTableName<T>());
            cmd.ExecuteNonQuery();
        }

        /// <summary>
        /// Explicit (dynamic) ClearTable command
        /// </summary>
        /// <param name="cmd">common SQLite-Command</param>
        /// <param name="tableType">Specific type decides, which table should be droped</param>
        public static void ClearTable(this SQLiteCommand cmd, Type tableType)
        {
            // This resolves the generic ClearTable by its single parameter. Exceptions arrive
            // wrapped in TargetInvocationException.
            MethodInfo clearTableMethod = typeof(SqliteSupportExtensions).GetMethod("ClearTable", new Type[] { typeof(SQLiteCommand) });
            MethodInfo clearTableMethodGeneric = clearTableMethod.MakeGenericMethod(tableType);
            clearTableMethodGeneric.Invoke(null, new object[] { cmd });
        }
        #endregion

        #region 1.2. Insert into
        /// <summary>
        /// Database independend DbContext insert operation
        /// </summary>
        /// <typeparam name="T">Entity Type to be inserted</typeparam>
        /// <param name="cmd">Ext. to DbCommand. The Command could be used multiple times if the CommandText remains unchanged after.</param>
        /// <param name="entity">Entity to be inserted</param>
        public static void Insert<T>(this DbCommand cmd, T entity) where T : class, new()
        {
            // An empty CommandText marks the first use of the command. The SQL is built once, and
            // later calls with the same command only add parameters.
            if (string.IsNullOrEmpty(cmd.CommandText))
            {
                StringBuilder insertSql = new StringBuilder("insert into " + getTableName<T>() + "(");
                StringBuilder valuesSql = new StringBuilder(" values (");
                PropertyInfo[] properites = getEntityProperties<T>().ToArray();

                DbParameter[] parameters = new DbParameter[properites.Length];
                for (int i = 0; i < properites.Length; i++)
                {
                    var pi = properites[i];

                    // The parameter name repeats the column name, so the else branch can rebuild
                    // the same names without rereading the SQL.
                    var columnName = "" + pi.getColumnName();
                    insertSql.Append(columnName + ",");
                    var parameterName = "@" + columnName;
                    valuesSql.Append(parameterName + ",");
                    // The prefix comes before the column name here, unlike the connection
                    // overload, which adds it itself.
                    parameters[i] = cmd.createDbParameter(parameterName, pi, entity);
                }

                insertSql.Replace(",", ")", insertSql.Length - 1, 1);
                valuesSql.Replace(",", ")", valuesSql.Length - 1, 1);
                insertSql.Append(valuesSql);
                // The parameters are added to the command's collection. On reuse, the previous
                // set is cleared before the new set with the same names is added.
                cmd.Parameters.AddRange(parameters);
                cmd.CommandText = insertSql.ToString();
            }
            else
            {
                PropertyInfo[] properites = getEntityProperties<T>().ToArray();
                DbParameter[] parameters = new DbParameter[properites.Length];
                for (int i = 0; i < properites.Length; i++)
                {
                    // These names must match the ones written when the SQL was first built. Both
                    // come from getColumnName, so a changed ColumnAttribute breaks a reused
                    // command.
                    var parameterName = "@" + properites[i].getColumnName();
                    parameters[i] = cmd.createDbParameter(parameterName, properites[i], entity);
                }
                cmd.Parameters.Clear();
                cmd.Parameters.AddRange(parameters);
            }

            try { cmd.ExecuteNonQuery(); } catch (Exception) { throw; }
        }
        #endregion

        #region 2. Select Operations

        /// <summary>
        /// Selects all entries from a table, according to the mapping type T.
        /// See implementation for further details.
        /// Note: The Class should have additional DataAnnotations (for Table Name, ...)
        /// that differ from the Class-Standards (Property & Class Name).
        /// </summary>
        /// <typeparam name="T">(generic) Class-of-Interest that defines a Table</typeparam>
        /// <param name="cmd">common SQLite-Command</param>
        /// <returns>enumerable set of elements determined by the mapped table.</returns>
        public static IEnumerable<T> Select<T>(this SQLiteCommand cmd) where T : class, new()
        {
            // Regex.Escape puts backslashes before regex metacharacters such as "." and does not
            // double single quotes. A schema-qualified name therefore gains a backslash inside the
            // quoted literal.
            cmd.CommandText = "select * from '" + Regex.Escape(getTableName<T>()) + "'";
            using (SQLiteDataReader reader = cmd.ExecuteReader())
            {
                int count = reader.FieldCount;
                List<T> entities = new List<T>();
                while (reader.Read())
                {
                    T entity = new T();
                    for (int i = 0; i < count; i++)
                    {
                        // Columns that hold DBNull are skipped, so those properties keep their default
                        // from new T().
                        var value = reader.GetValue(i);
                        if (value != DBNull.Value)
                        {
                            // The reader's column name is matched against each property's column
                            // name, so ColumnAttribute renames are honoured here. A column with no
                            // matching property leaves the lookup null and then throws. SetValue needs
                            // the reader's runtime type to fit the property type, for example a long
                            // read into an int property throws.
                            var property = getEntityProperties<T>().FirstOrDefault(p => p.getColumnName() == reader.GetName(i)) ?? typeof(T).GetProperty(reader.GetName(i));
                            property.SetValue(entity, reader.GetValue(i), null);
                        }
                    }
                    entities.Add(entity);
                }
                // All rows are read before returning. The reader is closed when this block ends.
                return entities;
            }
        }

        /// <summary>
        /// Depend on the used DbContext Select operations may differ in some aspects.
        /// E.g. SQLite has no default IsNull keyword - so the we could use "collate rtrim" statement to avoid
        /// a failure on queries - but this is only true for string cols. So
        /// we have to replace the _NULL or _EMPTY sql statements by the relevant .NET types instead.
        /// </summary>
        /// <typeparam name="T">Entity type to be selected</typeparam>
        /// <param name="db">Extension of DbContext</param>
        /// <returns>list of entities</returns>
        public static IEnumerable<T> Select<T>(this DbContext db) where T : class, new()
        {
            // The columns are aliased to property names, so SqlQuery can map renamed columns. The
            // query runs lazily when enumerated.
            return db.Database.SqlQuery<T>(createBaseSql<T>().ToString());
        }

        /// <summary>
        /// Helper operation to reduce unnecessary select queries
        /// </summary>
        /// <typeparam name="T">Entity type to be selected</typeparam>
        /// <param name="db">Extension of DbContext</param>
        /// <param name="whereStatement">A Sql where query condition</param>
        /// <see cref="SqliteSupportExtensions.Select{T}(DbContext)"/>
        public static IEnumerable<T> SelectWhere<T>(this DbContext db, string whereStatement) where T : class, new()
        {
            var sql = createBaseSql<T>();
            // The caller's condition is appended as written.
            sql.Append(" where ").Append(whereStatement);
            return db.Database.SqlQuery<T>(sql.ToString());
        }

        /// <summary>
        /// Helper operation to reduce unnecessary in-memory select queries
        /// only where a given function matches one/multiple table column-name(s).
        /// This could either be combined with an AND or an OR combination.
        /// </summary>
        /// <typeparam name="T">Entity type to be selected</typeparam>
        /// <param name="db">Extension of DbContext</param>
        /// <param name="valuesFunc">A function where parameter is the db-column name. Return will set WHERE statement(s).</param>
        /// <param name="combination">Enumeration symbolizing the combination of multiple conditions.</param>
        public static IEnumerable<T> SelectWhere<T>(this DbContext db, Func<string, object> valuesFunc, combination combination) where T : class, new()
        {
            var sql = createBaseSql<T>();
            sql.Append(" where ");
            var parameterContainer = new List<DbParameter>();
            foreach (var pi in getEntityProperties<T>())
            {
                // valuesFunc is called with the property name, not the column name. A null return
                // leaves that column out of the filter.
                object pvalue = valuesFunc.Invoke(pi.Name);
                if (pvalue != null)
                {
                    // Each condition ends with " AND " or " OR ", and the suffix is trimmed after
                    // the loop.
                    sql.Append(pi.getColumnName() + " = " + "@" + pi.getColumnName() + " " + combination + " ");
                    parameterContainer.Add(db.Database.Connection.createDbParameter(pi, pvalue));
                }
            }
            if (!parameterContainer.Any())
            {
                // With no conditions, this removes the 7 characters of " where ", leaving the
                // plain base select.
                sql.Remove(sql.Length - 7, 7); // no "@" key added - remove the whole statement
            }
            else
            {
                switch (combination)
                {
                    // The length 5 is " AND " and the length 4 is " OR ". Both include their
                    // surrounding spaces.
                    case combination.AND: sql.Remove(sql.Length - 5, 5); break;
                    case combination.OR: sql.Remove(sql.Length - 4, 4); break;
                }
            }
            // The parameter names come from getColumnName, which matches the "@" names written
            // into the SQL above.
            return db.Database.SqlQuery<T>(sql.ToString(), parameterContainer.ToArray());
        }

        /// <summary>
        /// Helper operation to reduce unnecessary select queries
        /// only where a given function matches one/multiple table column-name(s).
        /// Connect the arguments as combination with a default AND combination.
        /// </summary>
        /// <typeparam name="T">Entity type to be selected</typeparam>
        /// <param name="db">Extension of DbContext</param>
        /// <param name="valuesFunc">A function where parameter is the db-column name. Return will set WHERE statement(s).</param>
        public static IEnumerable<T> SelectWhere<T>(this DbContext db, Func<string, object> valuesFunc) where T : class, new()
        {
            return SelectWhere<T>(db, valuesFunc, combination.AND);
        }
        #endregion

        #region 3. Used Helper Functions

        /// <summary>
        /// The receiver is the SQL type name, so `addMapping&lt;int&gt;("INT")` reads as mapping
        /// int to INT. Adding the same type twice throws ArgumentException.
        /// </summary>
        static void addMapping<T>(this string sqliteType)
        {
            m_sqliteTypeMapping.Add(typeof(T), sqliteType);
        }

        /// <summary>
        /// Create a database independed DbParameter to be used for consistent DbCommands.
        /// </summary>
        /// <typeparam name="T">entity type</typeparam>
        /// <param name="command">Calling DbCommand</param>
        /// <param name="parameterName">SQL parameter name</param>
        /// <param name="pi">(Entity) Property Info - used for value, name and PropertyType</param>
        /// <param name="entity">Entity type of <see cref="Dalrotia.SystemSpeedup.Infrastructure.Domain.SqliteSupportExtensions.createDbParameter(DbCommand,string,System.Reflection.PropertyInfo,object)"/></param>
        /// <returns>DbParameter used for SQLiteCommand and SqlCommand</returns>
        static DbParameter createDbParameter(this DbCommand command, string parameterName, PropertyInfo pi, object entity)
        {
            // Null values are stored as DBNull for both providers. Only SqlClient values are
            // clamped for DateTime.
            var pValue = GetValue(pi, entity);
            if (command is SQLiteCommand)
            {
                if (pValue == null) { pValue = DBNull.Value; }
                return new SQLiteParameter(parameterName, pValue);
            }
            if (command is SqlCommand)
            {
                if (pValue == null) // SqlClient uses DBNull instead of null
                {
                    pValue = DBNull.Value;
                }
                else if (pi.PropertyType.IsAssignableFrom(typeof(DateTime))) // non-nullable datetime - check range
                {
                    DateTime datetime = (DateTime)pValue;
                    if (datetime < SqlDateTime.MinValue.Value) { pValue = SqlDateTime.MinValue.Value; }
                    else if (datetime > SqlDateTime.MaxValue.Value) { pValue = SqlDateTime.MaxValue.Value; }
                }
                return new SqlParameter(parameterName, pValue);
            }

            // ATTENTION: EntityParameters are not consistent. CodeFirst DbContext prefixes the parameterName - while EDM (EntityDataModel) does not.
            var parameter = new EntityParameter(parameterName, (DbType)(-1), 0, null);
            parameter.Value = pValue;
            return parameter;
        }

        /// <summary>
        /// <see cref="Dalrotia.SystemSpeedup.Infrastructure.Domain.SqliteSupportExtensions.createDbParameter(DbCommand,string,System.Reflection.PropertyInfo,object)"/>
        /// </summary>
        /// <param name="dbConnection">DbConnection used for evaluation of parameter type</param>
        /// <param name="pi">(Entity) Property Info - used for name and PropertyType</param>
        /// <param name="parameterValue">Value to be used for attribute and evaluation of parameter type</param>
        /// <returns>DbParameter used for SQLiteCommand and SqlCommand</returns>
        static DbParameter createDbParameter(this DbConnection dbConnection, PropertyInfo pi, object parameterValue)
        {
            // The name is built from the column, so it must match the "@column" text in
            // SelectWhere's SQL.
            var parameterName = "@" + pi.getColumnName();
            if (dbConnection is SQLiteConnection)
            {
                if (parameterValue == null) { parameterValue = DBNull.Value; }
                return new SQLiteParameter(parameterName, parameterValue);
            }

            if (dbConnection is SqlConnection)
            {
                if (parameterValue == null) // SqlClient uses DBNull instead of null
                {
                    parameterValue = DBNull.Value;
                }
                else if (pi.PropertyType.IsAssignableFrom(typeof(DateTime))) // non-nullable datetime - check range
                {
                    DateTime datetime = (DateTime)parameterValue;
                    if (datetime < SqlDateTime.MinValue.Value) { parameterValue = SqlDateTime.MinValue.Value; }
                    else if (datetime > SqlDateTime.MaxValue.Value) { parameterValue = SqlDateTime.MaxValue.Value; }
                }
                return new SqlParameter(parameterName, parameterValue);
            }

            // ATTENTION: EntityParameters are not consistent. CodeFirst DbContext prefixes the parameterName - while EDM (EntityDataModel) does not.
            var parameter = new EntityParameter(parameterName, (DbType)(-1), 0, null);
            parameter.Value = parameterValue;
            return parameter;
        }

        static bool isNullableType(this PropertyInfo pi)
        {
            return pi.PropertyType.IsGenericType && pi.PropertyType.GetGenericTypeDefinition() == typeof(Nullable<>);
        }

        /// <summary>
        /// Cache delivering PropertyInfo[] from a specific class. Mismatch in cashed return vs (runtime) type-filter
        /// will lead to an exception.
        /// </summary>
        /// <typeparam name="T">The non-abstract class with a public default constructor</typeparam>
        /// <returns>Cashed PropertyInfo[] for provided class type - reduces "slow" reflection utilization.</returns>
        static PropertyInfo[] getEntityProperties<T>() where T : class, new()
        {
            if (!m_entityProperties.ContainsKey(typeof(T)))
            {
                // Only properties with both a getter and a setter, whose getter is not virtual,
                // count as mapped. This excludes virtual navigation properties. The result is
                // cached per type and never refreshed.
                m_entityProperties[typeof(T)] = typeof(T).GetProperties().Where(pi => pi.GetAccessors().Length == 2 && !pi.GetAccessors()[0].IsVirtual).ToArray();
            }
            return m_entityProperties[typeof(T)];
        }

        /// <summary>
        /// Helper function to create a matching db-format, according to given object type.
        /// </summary>
        /// <param name="value">input value to be evaluated</param>
        /// <returns>Database specific Sql-language compliant value</returns>
        /// <remarks>Obsolete due to provided parameter mechanism! - Wherever, keep in your mind that format is SqLite compliant</remarks>
        static string formatDataString(this object value)
        {
            if (value is DateTime)
            {
                // The fixed ISO-like format with milliseconds does not depend on culture, so dates
                // stored this way sort as text.
                return "'" + ((DateTime)value).ToString("yyyy-MM-ddTHH:mm:ss.fff") + "'"; // COMPLIANCE WITH EF
            }
            if (value is string)
            {
                // Single quotes are doubled to escape them inside a SQL string literal.
                return "'" + ((string)value).Replace("'", "''") + "'";
            }
            if (value != null)
            {
                return value.ToString();
            }
            // A null value becomes the literal SQL null, not a quoted string.
            return "null";
        }

        /// <summary>
        /// Tablename w\o specific schem.
        /// </summary>
        /// <typeparam name="T">The non-abstract class of interest defining a DataBase Table.</typeparam>
        /// <returns>String with name of an existing Table (in Sql)</returns>
        static string getTableName<T>()
        {
            var definintTableAttribute = typeof(T).GetCustomAttribute<TableAttribute>();
            if (definintTableAttribute != null)
            {
                // An empty schema falls back to the bare name. A TableAttribute always has a name,
                // since its constructor requires one.
                if (!string.IsNullOrEmpty(definintTableAttribute.Schema)) { return definintTableAttribute.Schema + "." + definintTableAttribute.Name; }
                else { return definintTableAttribute.Name; }
            }
            return typeof(T).Name;
        }

        /// <summary>
        /// Extract the underlying ColumnName (if any)
        /// </summary>
        /// <param name="pi">PropertyInfo of target property</param>
        /// <returns>Target name with respect to ColumnAttribute.ColumnName - if exists</returns>
        static string getColumnName(this PropertyInfo pi)
        {
            // The attribute's Name may be null, as in [Column(Order=1)]. In that case the property
            // name is used.
            var definingColumnAttribute = pi.GetCustomAttribute<ColumnAttribute>(true);
            if (definingColumnAttribute != null && !string.IsNullOrEmpty(definingColumnAttribute.Name))
            {
                return definingColumnAttribute.Name;
            }
            else { return pi.Name; }
        }

        /// <summary>
        /// Base Sql building subprocedure. Used for further specific matches such as case-sensitivity on MSSQL
        /// </summary>
        /// <typeparam name="T">The entity type of interest that defines a Table-buildup</typeparam>
        /// <returns><see cref="System.Text.StringBuilder"/> typed base select statement</returns>
        static StringBuilder createBaseSql<T>() where T : class, new()
        {
            StringBuilder sql = new StringBuilder("select ");
            foreach (var pi in getEntityProperties<T>())
            {
                // keep in mind that to use special renaming databases, you will be forced to use a unified query language.
                // for backward compliance with standard EF Database - dbcontext all columns are aliased by its properties.
                sql.Append(pi.getColumnName() + " as " + pi.Name + ",");
            }
            // The trailing comma after the last alias becomes " from ". A type with no mapped
            // properties would instead replace the "t" of "select".
            sql.Replace(",", " from ", sql.Length - 1, 1);
            sql.Append(getTableName<T>());
            return sql;
        }

        public static T GetCustomAttribute<T>(this Type type)
        {
            // Inherited attributes are included. The method returns null when the type has none.
            return (T)type.GetCustomAttributes(typeof(T), true).FirstOrDefault();
        }

        public static object GetCustomAttribute(this PropertyInfo pi, Type type, bool inherit)
        {
            return pi.GetCustomAttributes(type, inherit).FirstOrDefault();
        }

        public static T GetCustomAttribute<T>(this PropertyInfo pi, bool inherit = true)
        {
            return (T)pi.GetCustomAttribute(typeof(T), inherit);
        }

        public static object GetValue(this PropertyInfo pi, object obj)
        {
            return pi.GetValue(obj, null);
        }
        #endregion

        #region 4. Depreciated

        /// <summary>
        /// Marked obsolete with error=true, so any call fails to compile. Values are written into
        /// the SQL as literals rather than as parameters.
        /// </summary>
        [Obsolete("Depreciated", true)]
        public static void InsertTranslated<T>(this SQLiteCommand cmd, T entity) where T : class, new()
        {
            StringBuilder insertSql = new StringBuilder("insert into " + typeof(T).Name + "(");
            StringBuilder valuesSql = new StringBuilder(" values (");
            foreach (var pi in getEntityProperties<T>())
            {
                insertSql.Append(pi.Name + ",");
                valuesSql.Append(pi.GetValue(entity).formatDataString() + ",");
            }
            insertSql.Replace(",", ")", insertSql.Length - 1, 1);
            valuesSql.Replace(",", ")", valuesSql.Length - 1, 1);
            insertSql.Append(valuesSql);
            cmd.CommandText = insertSql.ToString();
            try { cmd.ExecuteNonQuery(); } catch (Exception) { throw; }
        }

        [Obsolete("Specific Approach is depreciated", true)]
        public static void InsertSqlite<T>(this SQLiteCommand cmd, T entity) where T : class, new()
        {
            if (string.IsNullOrEmpty(cmd.CommandText))
            {
                StringBuilder insertSql = new StringBuilder("insert into " + typeof(T).Name + "(");
                StringBuilder valuesSql = new StringBuilder(" values (");

                PropertyInfo[] properites = getEntityProperties<T>().ToArray();
                SQLiteParameter[] parameters = new SQLiteParameter[properites.Length];
                for (int i = 0; i < properites.Length; i++)
                {
                    var pi = properites[i];
                    insertSql.Append(pi.Name + ",");
                    // Positional names such as @param0 depend on property order, which reflection
                    // does not guarantee to stay the same.
                    var parameterName = "@param" + i;
                    valuesSql.Append(parameterName + ",");
                    parameters[i] = new SQLiteParameter(parameterName, pi.GetValue(entity));
                }

                insertSql.Replace(",", ")", insertSql.Length - 1, 1);
                valuesSql.Replace(",", ")", valuesSql.Length - 1, 1);
                insertSql.Append(valuesSql);
                cmd.Parameters.AddRange(parameters);
                cmd.CommandText = insertSql.ToString();
            }
            else
            {
                PropertyInfo[] properites = getEntityProperties<T>().ToArray();
                SQLiteParameter[] parameters = new SQLiteParameter[properites.Length];
                for (int i = 0; i < properites.Length; i++)
                {
                    parameters[i] = new SQLiteParameter("@param" + i, properites[i].GetValue(entity));
                }

                cmd.Parameters.AddRange(parameters);
            }

            try { cmd.ExecuteNonQuery(); } catch (Exception) { throw; }
        }
        #endregion
    }
}
