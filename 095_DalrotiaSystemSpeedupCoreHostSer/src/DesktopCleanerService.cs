using Dalrotia.SystemSpeedup.Core.Services.Interface;
using Microsoft.Practices.Unity;

namespace Dalrotia.SystemSpeedup.Core.Host.Services
{
    /// <summary>
    /// Reads and stores desktop-tidying extension lists, one list per consolidation type.
    /// </summary>
    public class DesktopCleanerService : HostBaseService, IDesktopCleanerServiceHost
    {
        [Dependency]
        public IUnityContainer Container { get; set; }

        private IDesktopCleanerBackend _backend;

        /// <summary>
        /// Resolves the backend lazily and caches it. It returns null when nothing is registered,
        /// so callers then fail with a NullReferenceException.
        /// </summary>
        private IDesktopCleanerBackend GetBackend()
        {
            if (_backend == null)
            {
                if (Container.IsRegistered<IDesktopCleanerBackend>())
                {
                    _backend = Container.Resolve<IDesktopCleanerBackend>();
                }
            }

            return _backend;
        }

        public DesktopCleanerLoadExtensionsResponse LoadExtensions(DesktopCleanerLoadExtensionsArgs args)
        {
            DesktopCleanerLoadExtensionsResponse response = new DesktopCleanerLoadExtensionsResponse
            {
                Extensions = null,
                Response = EResponse.Success
            };

            // Only None and Cut map to a backend extension set; any other type returns Failed with
            // null Extensions.
            switch (args.ConsolidationType)
            {
                case DesktopCleanerConsolidationType.None:
                    response.Extensions = GetBackend().GetExtensions(DesktopCleanerExtension.None);
                    break;

                case DesktopCleanerConsolidationType.Cut:
                    response.Extensions = GetBackend().GetExtensions(DesktopCleanerExtension.Cut);
                    break;

                default:
                    response.Response = EResponse.Failed;
                    break;
            }

            return response;
        }

        public DefaultResponse SaveExtensions(DesktopCleanerSaveExtensionsArgs args)
        {
            // Any unknown consolidation type stores nothing and reports Failed.
            switch (args.ConsolidationType)
            {
                case DesktopCleanerConsolidationType.None:
                    GetBackend().SetExtensions(DesktopCleanerExtension.None, args.Extensions);
                    return new DefaultResponse { Response = EResponse.Success };

                case DesktopCleanerConsolidationType.Cut:
                    GetBackend().SetExtensions(DesktopCleanerExtension.Cut, args.Extensions);
                    return new DefaultResponse { Response = EResponse.Success };

                default:
                    return new DefaultResponse { Response = EResponse.Failed };
            }
        }
    }
}
