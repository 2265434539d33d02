/*
 * Persists cached responses and the dependency links between resource locations in two fixed
 * LiteDB collections. Every operation opens the "Responses" or "Dependencies" collection by name
 * on each access. Responses are saved or replaced by AddOrUpdate and read back through
 * TryGetValue. Dependency records tie a stored response to a location it depends on, so when that
 * location is removed the dependent responses are deleted with it.
 */
using Dalrotia.Acp.Caching.SmartCache;
using LiteDB;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Dalrotia.Acp.Caching.LiteDb
{
    public class LiteDbStorage : IStorage
    {
        private readonly LiteDatabase database;

        public LiteDbStorage(string pathToDb)
        {
            database = new LiteDatabase(pathToDb);
        }

        private ILiteCollection<PersistentCacheEntry> Responses
        {
            get { return database.GetCollection<PersistentCacheEntry>("Responses"); }
        }

        private ILiteCollection<PersistentDependency> Dependencies
        {
            get { return database.GetCollection<PersistentDependency>("Dependencies"); }
        }

        public void AddDependentResources(ResourceLocation location, IEnumerable<ResourceLocation> dependentResources)
        {
            // One record is inserted per dependent resource, and duplicates are not checked.
            foreach (var resource in dependentResources)
            {
                Dependencies.Insert(new PersistentDependency
                {
                    Location = location.ToString(),
                    DependentLocation = resource.ToString(),
                });
            }
        }

        public void AddOrUpdate(ResourceLocation location, CacheEntry cacheEntry)
        {
            Responses.Upsert(new PersistentCacheEntry(location, cacheEntry));
        }

        public void RemoveDependentEntries(ResourceLocation location)
        {
            // For example, if A and B both depend on C, removing C finds two records. The loop
            // then deletes responses A and B along with every record whose dependent location is
            // C.
            var cachedDependencies = Dependencies.Find(x => x.DependentLocation == location.ToString()).ToList();
            foreach (var dependency in cachedDependencies)
            {
                Responses.Delete(dependency.Location);
                Dependencies.DeleteMany(x => x.DependentLocation == dependency.DependentLocation);
            }
        }

        public bool TryGetValue(ResourceLocation location, out CacheEntry cacheEntry)
        {
            // The lookup compares the stored Id with location.ToString().
            var inStorage = Responses.FindOne(x => x.Id == location.ToString());

            if (inStorage == null)
            {
                cacheEntry = null;
                return false;
            }

            // A found document can still yield false, because ToCacheEntry decides the result.
            var result = inStorage.ToCacheEntry(out cacheEntry);
            return result;
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing && database != null)
            {
                database.Dispose();
            }
        }
    }
}
