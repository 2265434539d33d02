using System;
using System.Collections.Generic;
using System.Linq;
using Dalrotia.SystemSpeedup.Core.Host.Services.Utilities;
using Dalrotia.SystemSpeedup.Core.Services.Interface;
using Dalrotia.SystemSpeedup.Infrastructure.Database;
using Microsoft.Practices.Unity;
using Dalrotia.SystemSpeedup.Core.Common.Library;

namespace Dalrotia.SystemSpeedup.Core.Host.Services
{
    /// <summary>
    /// The service class to manage the exclusion list
    /// </summary>
    public class ExclusionListService : HostBaseService
    {
        /// <summary>
        /// Resolved lazily by GetBackend and kept once found; stays null while the container has no
        /// registration, so every public call must handle a null backend.
        /// </summary>
        private IExclusionListBackend _backend;

        /// <summary>
        /// Unity container with all components that need data
        /// </summary>
        public IUnityContainer Container { get; set; }

        /// <summary>
        /// Gets or sets the database service.
        /// </summary>
        /// <value>
        /// The database service.
        /// </value>
        public DatabaseService DatabaseService { get; set; }

        /// <summary>
        /// Returns null when no IExclusionListBackend is registered; a later call tries again,
        /// since only a successful resolve is cached.
        /// </summary>
        private IExclusionListBackend GetBackend()
        {
            // check if the backend was already been initialized on an earlier attempt
            if (null == _backend)
            {
                if (Container.IsRegistered<IExclusionListBackend>())
                {
                    _backend = Container.Resolve<IExclusionListBackend>();
                }
            }
            return _backend;
        }

        /// <summary>
        /// Recomputes the cached cleaner results for one table after rows were deleted, then
        /// refreshes its statistics from that cache, so counts match the remaining rows.
        /// </summary>
        private void RebuildResultsCache(string scannerName, string tableName, IDatabaseService databaseService)
        {
            var cleanerResultsCache = new CleanerResultsCache();
            cleanerResultsCache.Init(scannerName, tableName, databaseService, Container.Resolve<ISettingsServiceHost>());
            cleanerResultsCache.Rebuild();
            CleanerCommonUtils.UpdateStatistics(tableName, databaseService, cleanerResultsCache);
        }

        /// <summary>
        /// Deletes every row whose UncheckedEntry starts with one of the given paths, one condition
        /// per item, then rebuilds that cleaner's cache.
        /// </summary>
        private void RemoveMatchingUncheckedEntries(CleanerName cleanerName, string tableName, List<string> list)
        {
            // Characters the backend cannot match are stripped first, so the stored prefix and the
            // LIKE pattern use the same form.
            var cleanedUpList = list.Select(StripUnsupportedChars).ToList();

            // Single quotes are doubled to keep the value inside the SQL literal, and the trailing
            // % makes it a prefix match, so excluding C:\Temp also drops C:\Temp\a.txt; a null
            // item becomes an empty prefix.
            var conditions = cleanedUpList.Select(item => new Dictionary<string, string> { { "UncheckedEntry", "! LIKE '" + (item ?? string.Empty).Replace("'", "''") + "%'" } }).ToList();

            var databaseService = Container.Resolve<IDatabaseService>();
            databaseService.BulkDelete(tableName, conditions);
            RebuildResultsCache(cleanerName.ToString(), tableName, databaseService);
        }

        /// <summary>
        /// Software exclusions match the Value column exactly, with no prefix or escaping, unlike
        /// folder and registry exclusions.
        /// </summary>
        private void RemoveMatchingValueEntries(CleanerName cleanerName, string tableName, List<string> list)
        {
            var conditions = list.Select(item => new Dictionary<string, string> { { "Value", item } }).ToList();

            var databaseService = Container.Resolve<IDatabaseService>();
            databaseService.BulkDelete(tableName, conditions);
            RebuildResultsCache(cleanerName.ToString(), tableName, databaseService);
        }

        /// <summary>
        /// Applies the exclusion to results.
        /// </summary>
        private void ApplyExclusionToResults(ExclusionType exclusionType, List<string> list)
        {
            // if nothing was added, don't do anything
            if (!list.Any())
            {
                return;
            }

            // Folders and registry keys can appear both in their own cleaner and in the privacy
            // cleaner, so both tables are purged; software only appears in privacy results.
            switch (exclusionType)
            {
                case ExclusionType.Folder:
                    RemoveMatchingUncheckedEntries(CleanerName.Junk, "CleanerJunkItems", list);
                    RemoveMatchingUncheckedEntries(CleanerName.Privacy, "CleanerPrivacyItems", list);
                    break;

                case ExclusionType.RegistryKey:
                    RemoveMatchingUncheckedEntries(CleanerName.Registry, "CleanerRegistryItems", list);
                    RemoveMatchingUncheckedEntries(CleanerName.Privacy, "CleanerPrivacyItems", list);
                    break;

                case ExclusionType.Software:
                    RemoveMatchingValueEntries(CleanerName.Privacy, "CleanerPrivacyItems", list);
                    break;
                    
                // Unknown exclusion types leave stored results untouched.
                default:
                    return;
            }
        }

        /// <summary>
        /// Gets the ExclusionListResponse for the given exclusion type from memory
        /// </summary>
        /// <param name="request">The GetExclusionList request.</param>
        /// <returns>
        /// a ExclusionListResponse with a list of the exclusion
        /// </returns>
        public ExclusionListResponse GetLoadedList(GetExclusionListRequest request)
        {
            // Reads through the same backend path as any other list request; no separate in-memory
            // copy is kept here.
            return GetList(request);
        }

        /// <summary>
        /// Set the list of exclusion for the given exclusion type 
        /// </summary>
        /// <param name="request">The exclusions list request.</param>
        /// <returns></returns>
        public ExclusionListResponse SetList(SetExclusionListRequest request)
        {
            var backend = GetBackend();
            if (null == backend)
            {
                // Without a backend an empty response with default Result is returned instead of
                // failing.
                return new ExclusionListResponse();
            }
            
            // Blank or whitespace-only entries are dropped and duplicates removed before saving,
            // so ["a", " ", "a"] is stored as ["a"].
            var distinctList = request.List.Where(item => !string.IsNullOrWhiteSpace(item)).Distinct().ToList();
            ExclusionListResponse response = new ExclusionListResponse { Result = backend.Save(request.ExclusionType, distinctList) };
            return response;
        }

        /// <summary>
        /// Deletes the exclusions item list for the specified exclusion type and return information about the delete operation
        /// </summary>
        /// <param name="request">The exclusions list request.</param>
        /// <returns></returns>
        public ExclusionListResponse DeleteRange(SetExclusionListRequest request)
        {
            var backend = GetBackend();
            if (null == backend)
            {
                // Same fallback as SetList when no backend is registered.
                return new ExclusionListResponse();
            }

            // Unlike SetList, the list is passed on as given, without removing blanks or
            // duplicates.
            var response = new ExclusionListResponse() { Result = backend.DeleteRange(request.ExclusionType, request.List) };
            return response;
        }
    }
}
