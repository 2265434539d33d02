/*
 * Stores and queries smart-cache documents in a LiteDB file, using the dataType string as the
 * collection name for every operation. Typed cache entries and resource-location records go
 * through the same database handle that the constructor opens. Reads return null or false on empty
 * input and never throw for it. Writes mostly go through Upsert, so writing the same id again
 * replaces the stored document. The instance owns the database and closes it on Dispose.
 */
using Dalrotia.Acp.Caching.SmartCache;
using ServiceStack.Text;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;

namespace Dalrotia.Acp.Caching.LiteDb
{
    /// <summary>
    /// The caller must dispose this, because the LiteDB file stays open until Dispose runs.
    /// </summary>
    public class CacheDataAccess : ICacheDataAccess
    {
        private readonly LiteDB.LiteDatabase database;

        public CacheDataAccess(string pathToDb)
        {
            // (ServiceStack.Text 10 has no SerializeToString extension; JsonSerializer writes the object's JSON.)
            // This registration is global to the process and runs on every construction;
            // JsonObject values are stored as their serialized string and parsed back on read.
            LiteDB.BsonMapper.Global.RegisterType<JsonObject>(jsonObj => JsonSerializer.SerializeToString(jsonObj), bson => JsonObject.Parse(bson.AsString));

            database = new LiteDB.LiteDatabase(pathToDb);
        }

        /// <summary>
        /// An empty or null id returns null without opening a collection; an unknown id also yields
        /// null.
        /// </summary>
        public SmartCacheResourceLocation Get(string dataType, string id)
        {
            if (string.IsNullOrEmpty(id))
            {
                return null;
            }

            var collection = database.GetCollection<SmartCacheResourceLocation>(dataType);
            var result = collection.FindById(id);
            return result;
        }

        /// <summary>
        /// Returns the first document that matches the predicate, or null when nothing matches or
        /// no predicate is given.
        /// </summary>
        public SmartCacheEntry<T> Get<T>(string dataType, Expression<Func<SmartCacheEntry<T>, bool>> predicate)
        {
            if (predicate == null)
            {
                return null;
            }

            var collection = database.GetCollection<SmartCacheEntry<T>>(dataType);
            var result = collection.FindOne(predicate);
            return result;
        }

        /// <summary>
        /// A null predicate gives null, not an empty list, so callers must check for both.
        /// </summary>
        public List<SmartCacheEntry<T>> GetAll<T>(string dataType, Expression<Func<SmartCacheEntry<T>, bool>> predicate)
        {
            if (predicate == null)
            {
                return null;
            }

            var collection = database.GetCollection<SmartCacheEntry<T>>(dataType);
            var result = collection.Find(predicate).ToList();
            return result;
        }

        /// <summary>
        /// Every document in the collection is loaded and CheckMatch is applied in memory, so the
        /// cost grows with the size of the collection. The matches are collected into a list before
        /// any delete runs, so no delete happens while query results are still being read.
        /// </summary>
        public void DeleteAll(string dataType, ResourceLocation resourceLocation)
        {
            var collection = database.GetCollection<SmartCacheResourceLocation>(dataType);
            var allEntries = collection.FindAll().ToList();
            var entriesToDelete = allEntries.Where(entry => resourceLocation.CheckMatch(entry.ResourceLocation)).ToList();
            foreach (var entry in entriesToDelete)
            {
                collection.Delete(entry.Id);
            }
        }

        /// <summary>
        /// Upsert returns true only when it inserts, so replacing an existing entry with the same
        /// id also returns false, just as null input does.
        /// </summary>
        public bool Create<T>(string dataType, SmartCacheEntry<T> data)
        {
            if (data == null)
            {
                return false;
            }

            var collection = database.GetCollection<SmartCacheEntry<T>>(dataType);
            var result = collection.Upsert(data);
            return result;
        }

        /// <summary>
        /// A record is rejected unless it has a ResourceLocation that passes IsValid.
        /// </summary>
        public bool Create(string dataType, SmartCacheResourceLocation data)
        {
            if (data?.ResourceLocation == null || data.ResourceLocation.IsValid() == false)
            {
                return false;
            }

            var collection = database.GetCollection<SmartCacheResourceLocation>(dataType);
            var result = collection.Upsert(data);
            return result;
        }
        
        /// <summary>
        /// Any() reads the sequence once and Upsert reads it again, so a lazy source is enumerated
        /// twice; the result counts only newly inserted documents.
        /// </summary>
        public int CreateList<T>(string dataType, IEnumerable<SmartCacheEntry<T>> data)
        {
            if (data == null || data.Any() == false)
            {
                return 0;
            }

            var collection = database.GetCollection<SmartCacheEntry<T>>(dataType);           
            var result = collection.Upsert(data);
            return result;
        }

        /// <summary>
        /// Returns false when no stored document has this entry's id; Update never inserts.
        /// </summary>
        public bool Update<T>(string dataType, SmartCacheEntry<T> data)
        {
            if (data == null)
            {
                return false;
            }

            var collection = database.GetCollection<SmartCacheEntry<T>>(dataType);
            var result = collection.Update(data);
            return result;
        }

        /// <summary>
        /// Uses the untyped collection, so this works for any document type stored under dataType.
        /// </summary>
        public bool Delete(string dataType, string id)
        {
            var collection = database.GetCollection(dataType);
            var result = collection.Delete(id);
            return result;
        }

        /// <summary>
        /// Drops the whole collection, unlike the other DeleteAll, which removes only matching
        /// locations.
        /// </summary>
        public void DeleteAll(string collectionName)
        {
            database.DropCollection(collectionName);
        }

        public bool Exist<T>(string dataType, string id)
        {
            if (string.IsNullOrEmpty(id))
            {
                return false;
            }

            var collection = database.GetCollection<SmartCacheEntry<T>>(dataType);
            var result = collection.Exists(document => document.Id == id);
            return result;
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Any exception from closing the database is swallowed, so Dispose never throws.
                try { database.Dispose(); } catch { }
            }
        }
    }
}
