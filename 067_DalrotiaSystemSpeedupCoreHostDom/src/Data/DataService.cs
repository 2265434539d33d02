/*
 * Provides data access over the single WindowsServiceStorage context that Unity injects. Reads,
 * bulk inserts and table clears go straight to SQLite through command extensions inside a
 * transaction. Change tracking goes through the context: GetData returns rows at once and attaches
 * them on a background task, and SetState marks entities for the next SaveChanges. New entities
 * get their key from an in-memory counter per type. Locks on the context serialize SaveChanges,
 * SetState and the background attach.
 */
using System.Collections.Generic;
using Dalrotia.SystemSpeedup.Infrastructure.Domain;
using System.Data.Entity;
using System.Data.Entity.Core.EntityClient;
using System.Data.Entity.Core.Objects;
using System.Data.Entity.Infrastructure;
using System;
using System.Linq;
using System.Data;
using System.Data.SQLite;
using Dalrotia.SystemSpeedup.Core.Common.Library;
using Dalrotia.SystemSpeedup.Infrastructure.Common;
using DbEntityEntry = System.Data.Entity.Infrastructure.DbEntityEntry;
using Dalrotia.SystemSpeedup.Infrastructure.Domain.Data;
using System.Reflection;
using System.ComponentModel.DataAnnotations;
using Microsoft.Practices.Unity;

namespace Dalrotia.SystemSpeedup.Core.Host.Domain.Data {
	internal class DataService : DataServiceBase, IDisposable {

		WindowsServiceStorage m_dbContext;

        // Holds the last ID for every auto-increment table
        private Dictionary<Type, decimal> m_idTable = new Dictionary<Type, decimal>();
        /// <summary>
        /// Caches the [Key] property that reflection finds for each entity type, so the lookup runs
        /// only once per type.
        /// </summary>
        private Dictionary<Type, PropertyInfo> m_pkPiTable = new Dictionary<Type, PropertyInfo>();

		/// <summary>
		/// Unity sets this property when it builds the service, and every other member reads the
		/// context through m_dbContext.
		/// </summary>
		[Dependency]
		public WindowsServiceStorage DbContext {
			get { return m_dbContext; }
            set {
                m_dbContext = value;
                var objectContext = ((IObjectContextAdapter)m_dbContext).ObjectContext;
            }
		}

        public override System.Collections.Generic.IEnumerable<T> GetData<T>() {
            try {
                IEnumerable<T> retValue = null;

                // Uses the context's own connection, opened and closed around the read, whereas
                // InsertBulk and ClearAll each create a new connection.
                SQLiteConnection conn = (SQLiteConnection) m_dbContext.Database.Connection;
                using (SQLiteCommand cmd = new SQLiteCommand(conn)) {
                    conn.Open();
                    using (SQLiteTransaction transaction = conn.BeginTransaction()) {
                        retValue = cmd.Select<T>();
                        transaction.Commit();
                    }
                    conn.Close();
                }

                // The caller gets the rows without waiting for them to be attached. Each item is
                // attached under the context lock and then announced. If one item fails, the error
                // is only written to debug output and the loop continues.
                TaskFactory.Start(MethodInfo.GetCurrentMethod().Name, new Action(() => {
                    foreach (T item in retValue) {
                        try {
                            lock (m_dbContext) {
                                m_dbContext.Attach<T>(item);
                            }
                            SendEntityAttachedNotification(this, item);
                        } catch (Exception ex) {
                            System.Diagnostics.Debug.WriteLine(ex.Message);
                        }
                    }
                }));
                return retValue;
            } catch (Exception) {
                throw;
            }
		}

		public override void SaveChanges() {
            lock (m_dbContext) {
                try {
                    m_dbContext.SaveChanges();
                } catch (Exception) {
                    throw;
                }
            }
		}

		public override void SetState<T>(T item, System.Data.EntityState state) {
            lock (m_dbContext) {
                try {
                    switch (state) {
                        case System.Data.EntityState.Added:
                            setPrimaryKey(item);
                            m_dbContext.Entry(item).State = System.Data.Entity.EntityState.Added;
                            break;
                        case System.Data.EntityState.Modified:
                        case System.Data.EntityState.Unchanged:
                        case System.Data.EntityState.Deleted:
                        case System.Data.EntityState.Detached:
                            // The cast goes by numeric value, and both enums give these members
                            // the same values (Detached 1, Unchanged 2, Added 4, Deleted 8,
                            // Modified 16).
                            m_dbContext.Entry(item).State = (System.Data.Entity.EntityState)state;
                            break;
                        default:
                            break;
                    }
                } catch (Exception) {
                    throw;
                }
            }
		}

        /// <summary>
        /// Assigns the next key for the entity's runtime type. The first call for a type seeds the
        /// counter with the database maximum and increments it, and later calls only increment. For
        /// example, a maximum of 41 gives 42, then 43. The counters live only in memory, one set
        /// per DataService instance.
        /// </summary>
        private void setPrimaryKey<T>(T item) {
            lock(m_idTable) {
                Type tableType = item.GetType();
                if (m_idTable.ContainsKey(tableType)) {
                    incrementPk(tableType, item);
                } else {
                    if (!m_pkPiTable.ContainsKey(tableType)) {
                        IEnumerable<PropertyInfo> pks = tableType
                            .GetProperties()
                            .Where(p => Dalrotia.SystemSpeedup.Infrastructure.Common.ReflectionExtensions.GetCustomAttribute<KeyAttribute>(p, true) != null);
                        // Exactly one key property is required. Composite keys and types without a
                        // key throw here, before anything is cached.
                        if (pks.Count() > 1) {
                            throw new NotImplementedException("Handling für Entitäten mit multiplen PKs ist nicht implementier.");
                        }
                        if (!pks.Any()) {
                            throw new NotImplementedException("Handling für Tabellen ohne PK ist nicht implementiert.");
                        }
                        PropertyInfo pi = pks.First();
                        m_pkPiTable.Add(tableType, pi);
                        // Only value-type keys get a counter. For other key types the property is
                        // cached but no value is ever set, because on later calls neither branch
                        // above applies.
                        if (pi.PropertyType.IsValueType) {
                            if (!m_idTable.ContainsKey(tableType)) {
                                m_idTable.Add(tableType, m_dbContext.GetMaxId<decimal>(item, pi.Name));
                            }
                            m_idTable[tableType]++;
                            pi.SetValue(item, m_idTable[tableType], null);
                        }
                    }
                }
            }
        }

        private void incrementPk(Type tableType, object item) {
            m_idTable[tableType]++;
            m_pkPiTable[tableType].SetValue(item, (decimal) m_idTable[tableType], null);
        }
		public override System.Data.EntityState GetState<T>(T item) {
			return (System.Data.EntityState)m_dbContext.Entry(item).State;
		}

		/// <summary>
		/// StoreWins overwrites the item's current values with those in the database, which
		/// discards unsaved edits.
		/// </summary>
		public override void RevertChanges(object item) {
			((IObjectContextAdapter)m_dbContext).ObjectContext.Refresh(RefreshMode.StoreWins, item);
		}

		/// <summary>
		/// Inserts every object as a row of T in one transaction on a separate connection. The
		/// objects are not tracked by the context and get no key from setPrimaryKey. An element
		/// that is not a T fails the foreach cast.
		/// </summary>
		public override void InsertBulk<T>(IEnumerable<object> pocos) {
			using (SQLiteConnection conn = new SQLiteConnection(m_dbContext.Database.Connection.ConnectionString))
			using (SQLiteCommand cmd = new SQLiteCommand(conn)) {
				conn.Open();
				using (SQLiteTransaction transaction = conn.BeginTransaction()) {
					foreach (T poco in pocos) 
						cmd.Insert(poco);
					transaction.Commit();
				}
				conn.Close();
			}
		}

		public void Dispose() {
			m_dbContext.Dispose();
		}

		/// <summary>
		/// Empties T's table in a single transaction on a separate connection, without touching
		/// entities the context already tracks.
		/// </summary>
		public override void ClearAll<T>() {
			using (SQLiteConnection conn = new SQLiteConnection(m_dbContext.Database.Connection.ConnectionString))
			using (SQLiteCommand cmd = new SQLiteCommand(conn)) {
				conn.Open();
				using (SQLiteTransaction transaction = conn.BeginTransaction()) {
					cmd.ClearTable<T>();
					transaction.Commit();
				}
				conn.Close();
			}
		}

		/// <summary>
		/// T must be the element type of one of the context's DbSet properties; otherwise pi is
		/// null and GetValue throws. A non-empty set is loaded with ToList and refreshed, so
		/// database values replace the tracked ones.
		/// </summary>
		public override void Reload<T>() {
			// get a list of all DbSets inside the dbContext and find the DbSet the correspondends with the type T
			PropertyInfo pi = m_dbContext.GetType().GetProperties().FirstOrDefault(p => p.PropertyType.IsGenericType && typeof(DbSet<T>).IsAssignableFrom(p.PropertyType));
			object dbSet = pi.GetValue(m_dbContext, null); //get the actual DbSet<T> object

			if (((DbSet<T>)dbSet).Count() > 0)
				((IObjectContextAdapter)m_dbContext).ObjectContext.Refresh(RefreshMode.StoreWins, ((DbSet<T>)dbSet).ToList());
		}
	}
}
