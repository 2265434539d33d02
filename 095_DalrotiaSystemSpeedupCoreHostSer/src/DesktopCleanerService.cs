/*
 * Loads and saves the file-extension lists the desktop cleaner uses for each consolidation type.
 * The Documents and Images types are mapped onto matching backend extension sets. The backend is
 * resolved lazily from the injected container on first use and then cached for later calls.
 */
using Dalrotia.SystemSpeedup.Core.Services.Interface;
using Microsoft.Practices.Unity;

namespace Dalrotia.SystemSpeedup.Core.Host.Services
{
    public class DesktopCleanerService : HostBaseService, IDesktopCleanerServiceHost
    {
        [Dependency]
        public IUnityContainer Container { get; set; }

        private IDesktopCleanerBackend _backend;

        /// <summary>
        /// Resolves and caches the backend on the first call where it is registered. While it is
        /// not registered, this returns null and checks the registration again on the next call.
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

        /// <summary>
        /// Extensions starts out null and Response starts out Success, so only the switch decides
        /// what changes.
        /// </summary>
        public DesktopCleanerLoadExtensionsResponse LoadExtensions(DesktopCleanerLoadExtensionsArgs args)
        {
            DesktopCleanerLoadExtensionsResponse response = new DesktopCleanerLoadExtensionsResponse
            {
                Extensions = null,
                Response = EResponse.Success
            };

            // Only Documents and Images map to a backend extension set; any other type returns Failed
            // with null Extensions.
            switch (args.ConsolidationType)
            {
                case DesktopCleanerConsolidationType.Documents:
                    response.Extensions = GetBackend().GetExtensions(DesktopCleanerExtension.Documents);
                    break;

                case DesktopCleanerConsolidationType.Images:
                    response.Extensions = GetBackend().GetExtensions(DesktopCleanerExtension.Images);
                    break;

                default:
                    response.Response = EResponse.Failed;
                    break;
            }

            return response;
        }

        /// <summary>
        /// Uses the same type-to-set mapping as LoadExtensions and passes args.Extensions through
        /// unchanged. Success is returned once the backend call returns without throwing.
        /// </summary>
        public DefaultResponse SaveExtensions(DesktopCleanerSaveExtensionsArgs args)
        {
            switch (args.ConsolidationType)
            {
                case DesktopCleanerConsolidationType.Documents:
                    GetBackend().SetExtensions(DesktopCleanerExtension.Documents, args.Extensions);
                    return new DefaultResponse { Response = EResponse.Success };

                case DesktopCleanerConsolidationType.Images:
                    GetBackend().SetExtensions(DesktopCleanerExtension.Images, args.Extensions);
                    return new DefaultResponse { Response = EResponse.Success };

                default:
                    return new DefaultResponse { Response = EResponse.Failed };
            }
        }
    }
}
