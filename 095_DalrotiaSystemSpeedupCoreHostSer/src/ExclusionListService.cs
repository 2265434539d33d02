/*
 * Serves exclusion lists by forwarding them to an IExclusionListBackend that is resolved lazily
 * from the injected Unity container. Each public call first gets the backend and returns an empty
 * ExclusionListResponse when none is registered. Lists read from the backend are cleaned,
 * deduplicated and sorted. Lists being saved are cleaned and deduplicated but not sorted, and
 * lists for deletion are passed through unchanged.
 */
using System.Linq;
using Dalrotia.SystemSpeedup.Core.Services.Interface;
using Dalrotia.SystemSpeedup.Infrastructure.Database;
using Microsoft.Practices.Unity;

namespace Dalrotia.SystemSpeedup.Core.Host.Services
{
    public class ExclusionListService : HostBaseService, IExclusionListServiceHost
    {
        [Dependency]
        public DatabaseService DatabaseService { get; set; }

        /// <summary>
        /// Cached after the first successful resolve. It stays null while nothing is registered.
        /// </summary>
        private IExclusionListBackend _backend;

        [Dependency]
        public IUnityContainer Container { get; set; }

        /// <summary>
        /// Resolves the backend only once. While it is unregistered, each call checks the container
        /// again, so a backend registered later is picked up.
        /// </summary>
        private IExclusionListBackend GetBackend()
        {
            if (_backend == null && Container.IsRegistered<IExclusionListBackend>())
            {
                _backend = Container.Resolve<IExclusionListBackend>();
            }

            return _backend;
        }

        public ExclusionListResponse GetList(GetExclusionListRequest request)
        {
            var backend = GetBackend();

            if (backend == null)
            {
                return new ExclusionListResponse();
            }

            var apiResult = backend.Get(request.ExclusionType, request.SessionId);

            // Drops blank entries and exact duplicates, then sorts ordinally by the default string
            // comparer. For example, ["b", " ", "a", "b"] becomes ["a", "b"].
            var items = apiResult.List
                .Where(item => !string.IsNullOrWhiteSpace(item))
                .Distinct()
                .OrderBy(i => i)
                .ToList();

            // Passes the backend's Processing flag through together with the cleaned list.
            return new ExclusionListResponse(apiResult.Processing, items);
        }

        /// <summary>
        /// Returns the same result as GetList for the same request.
        /// </summary>
        public ExclusionListResponse GetLoadedList(GetExclusionListRequest request)
        {
            return GetList(request);
        }

        public ExclusionListResponse SetList(SetExclusionListRequest request)
        {
            var backend = GetBackend();

            if (backend == null)
            {
                return new ExclusionListResponse();
            }

            // Same cleaning as GetList without sorting, so the backend receives entries in their
            // original order.
            var items = request.List
                .Where(item => !string.IsNullOrWhiteSpace(item))
                .Distinct()
                .ToList();

            var result = backend.Save(request.ExclusionType, items);

            return new ExclusionListResponse
            {
                Result = result
            };
        }

        public ExclusionListResponse DeleteRange(SetExclusionListRequest request)
        {
            var backend = GetBackend();

            if (backend == null)
            {
                return new ExclusionListResponse();
            }

            // Forwards request.List as given, without removing blanks or duplicates.
            var result = backend.DeleteRange(request.ExclusionType, request.List);

            return new ExclusionListResponse
            {
                Result = result
            };
        }
    }
}
