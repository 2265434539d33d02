/*
 * Implements the data service over a SQLite-backed Entity Framework context: reads go through the
 * context's own connection and then attach their results in the background, while bulk inserts and
 * table clears open fresh connections, run inside one transaction and bypass change tracking.
 * State changes, SaveChanges and the background attach loop all lock on the context, so its
 * tracking is serialized. Entities marked Added get their primary key from an in-memory counter
 * per type, seeded from the database maximum on first use.
 */
namespace Dalrotia.SystemSpeedup.Core.Client.Domain.Data
{
    using Dalrotia.SystemSpeedup.Core.Common.Library;
    using Dalrotia.SystemSpeedup.Infrastructure.Domain;
    using Dalrotia.SystemSpeedup.Infrastructure.Domain.Data;
    using System;
    using System.ComponentModel.DataAnnotations;
    using System.Data;
    using System.Data.Entity.Infrastructure;
    using System.Data.Entity.Core.Objects;
    using System.Data.SQLite;
    using System.Linq;
    using System.Collections.Generic;
    using System.Reflection;
    using System.Collections.Concurrent;

    internal class DataService : DataServiceBase
    {
        private SqliteTempStorage m_dbContext;
        /// <summary>
        /// Last key handed out per entity type; an entry exists only for types whose key property
        /// is a value type.
        /// </summary>
        private Dictionary<Type, decimal> m_idTable = new Dictionary<Type, decimal>();
        /// <summary>
        /// Key property found by reflection per type, cached so the attribute scan runs once per
        /// type.
        /// </summary>
        private Dictionary<Type, PropertyInfo> m_pkPiTable = new Dictionary<Type, PropertyInfo>();

        /// <summary>
        /// Unity fills this property after construction, injecting the container's single
        /// SqliteTempStorage.
        /// </summary>
        [Microsoft.Practices.Unity.Dependency()]
        public SqliteTempStorage DbContext
        {
            get
            {
                return m_dbContext;
            }

            set
            {
                m_dbContext = value;

                // Forces creation of the ObjectContext.
                var objectContext = ((IObjectContextAdapter)DbContext).ObjectContext;
            }
        }

        public override IEnumerable<T> GetData<T>()
        {
            try
            {
                IEnumerable<T> list = null;

                // Uses the context's own connection rather than a new one, and closes it again
                // after the read.
                var connection = (SQLiteConnection)DbContext.Database.Connection;
                using (var command = new SQLiteCommand(connection))
                {
                    connection.Open();

                    using (var transaction = connection.BeginTransaction())
                    {
                        list = command.Select<T>();
                        transaction.Commit();
                    }

                    connection.Close();
                }

                // Attaching runs on a background task, so the list is returned before its entities
                // are tracked; any exception while attaching an item is swallowed and that item
                // gets no notification.
                TaskFactory.Start(MethodBase.GetCurrentMethod().Name, () =>
                {
                    foreach (var obj in list)
                    {
                        try
                        {
                            // Same lock as SetState and SaveChanges, since an Entity Framework
                            // context is not thread-safe.
                            lock (DbContext)
                            {
                                DbContext.Attach<T>(obj);
                            }
                            SendEntityAttachedNotification(this, obj);
                        }
                        catch (Exception) { }
                    }
                }, null);

                return list;
            }
            catch (Exception)
            {
                throw;
            }
        }

        public override void SaveChanges()
        {
            lock (DbContext)
            {
                try
                {
                    DbContext.SaveChanges();
                }
                catch (Exception)
                {
                    throw;
                }
            }
        }

        public override void SetState<T>(T item, EntityState state)
        {
            lock (DbContext)
            {
                try
                {
                    switch (state)
                    {
                        case EntityState.Added:
                            // The key is set before the entry becomes Added so the context tracks
                            // the entity with its final key.
                            this.setPrimaryKey<T>(item);
                            DbContext.Entry<T>(item).State = System.Data.Entity.EntityState.Added;
                            break;
                        case EntityState.Detached:
                        case EntityState.Unchanged:
                        case EntityState.Deleted:
                        case EntityState.Modified:
                            // The cast converts by numeric value, so it holds only while both
                            // EntityState enums use the same underlying numbers.
                            DbContext.Entry<T>(item).State = (System.Data.Entity.EntityState)state;
                            break;

                        // Values not listed leave the entry unchanged.
                        default:
                            break;
                    }
                }
                catch (Exception)
                {
                    throw;
                }
            }
        }

        private void setPrimaryKey<T>(T item)
        {
            lock (m_idTable)
            {
                var type = item.GetType();

                if (m_idTable.ContainsKey(type))
                {
                    incrementPk(type, item);
                }
                else
                {
                    if (!m_pkPiTable.ContainsKey(type))
                    {
                        var propertyInfos = type.GetProperties();

                        var query = propertyInfos.Where(pi => pi.GetCustomAttribute<KeyAttribute>(true) != null);

                        // Exactly one [Key] property is required; composite or missing keys throw
                        // on the first Added of that type.
                        if (query.Count() > 1)
                        {
                            throw new NotImplementedException("Handling für Entitäten mit multiplen PKs ist nicht implementier.");
                        }

                        if (!query.Any())
                        {
                            throw new NotImplementedException("Handling für Tabellen ohne PK ist nicht implementiert.");
                        }

                        var pkPi = query.First();

                        m_pkPiTable.Add(type, pkPi);

                        // Reference-typed keys are cached in m_pkPiTable but get no counter, so
                        // this and later calls leave them as they are.
                        if (pkPi.PropertyType.IsValueType)
                        {
                            if (!m_idTable.ContainsKey(type))
                            {
                                // Seeded once from the highest stored key: if GetMaxId returns 41,
                                // this item gets 42 and the next Added item of the type gets 43
                                // through incrementPk.
                                m_idTable.Add(type, DbContext.GetMaxId<decimal>(item, pkPi.Name));
                            }

                            m_idTable[type]++;
                            pkPi.SetValue(item, m_idTable[type], null);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Callers must hold the m_idTable lock, and the type must already have entries in both
        /// tables.
        /// </summary>
        private void incrementPk(Type tableType, object item)
        {
            m_idTable[tableType]++;
            m_pkPiTable[tableType].SetValue(item, m_idTable[tableType], null);
        }

        public override EntityState GetState<T>(T item)
        {
            // Casts the Entity Framework state back by numeric value, mirroring SetState.
            return (EntityState)DbContext.Entry<T>(item).State;
        }

        /// <summary>
        /// StoreWins overwrites the item's current values with those in the database, discarding
        /// unsaved edits.
        /// </summary>
        public override void RevertChanges(object item)
        {
            ((IObjectContextAdapter)DbContext).ObjectContext.Refresh(RefreshMode.StoreWins, item);
        }

        /// <summary>
        /// Each object is cast to T, so an object of another type throws InvalidCastException;
        /// Commit is then never reached and disposing the transaction rolls it back, inserting
        /// nothing. Rows written here are not tracked by DbContext.
        /// </summary>
        public override void InsertBulk<T>(IEnumerable<object> pocos)
        {
            // Damit die Connection im Falle eines Fehler auf jeden Fall geschlossen wird (und andere Zugriffe auf die DB nicht verhindert werden)!

            using (
                var connection = new SQLiteConnection(DbContext.Database.Connection.ConnectionString)
                )
            {
                connection.Open();
                using (var command = new SQLiteCommand(connection))
                {
                    // Die Transaction ist aus Performance-Gründen wichtig, läßt das Schreiben in die Datenbank von mehreren 100ms/Eintrag in die entsprechende Connection Open-Close Zeit (wenige ms/1000 Eintrag) deutlich schrumpfen.
                    // Obwohl die Transaction eine Method der Connection ist, wird sie für das Command benötigt.
                    using (var transaction = connection.BeginTransaction())
                    {
                        foreach (var poco in pocos)
                            command.Insert<T>((T)poco);

                        transaction.Commit();
                    }
                }
                connection.Close();
            }
        }

        /// <summary>
        /// Empties T's table through a separate connection; the key counters in m_idTable are not
        /// reset, so later Added entities continue numbering from the cached value.
        /// </summary>
        public override void ClearAll<T>()
        {
            using (
                var connection = new SQLiteConnection(DbContext.Database.Connection.ConnectionString)
                )
            {
                connection.Open();
                using (var command = new SQLiteCommand(connection))
                {
                    using (var transaction = connection.BeginTransaction())
                    {
                        command.ClearTable<T>();
                        transaction.Commit();
                    }
                }
                connection.Close();
            }
        }

        public override void Reload<T>()
        {
            // Refreshes only entities of T the context already tracks locally; rows added to the
            // table since, for example by InsertBulk, are not loaded.
            var dbSet = m_dbContext.Set(typeof(T));

            ((IObjectContextAdapter)m_dbContext).ObjectContext.Refresh(RefreshMode.StoreWins, dbSet.Local.Cast<object>().ToList());
        }
    }
}
