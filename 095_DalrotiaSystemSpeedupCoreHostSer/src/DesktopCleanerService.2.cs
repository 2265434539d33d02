/*
 * Reads and writes the desktop cleaner's extension lists through a backend that is resolved lazily
 * from the Unity container. Both methods map the Documents and Images consolidation types to the
 * matching backend list and report Failed for any other type.
 */
using Dalrotia.SystemSpeedup.Core.Services.Interface;
using Microsoft.Practices.Unity;
using Log = Dalrotia.Optimizer.Common.Tools.Log;

namespace Dalrotia.SystemSpeedup.Core.Host.Services
{
    public partial class DesktopCleanerService : HostBaseService
    {
        public IUnityContainer Container { get; set; }

        /// <summary>
        /// Resolves the backend once and caches it in _backend; while the interface is not
        /// registered, it returns null and tries to resolve again on the next call. Container must
        /// be set before the first call.
        /// </summary>
        private IDesktopCleanerBackend GetBackend()
        {
            if (_backend == null && Container.IsRegistered<IDesktopCleanerBackend>())
            {
                _backend = Container.Resolve<IDesktopCleanerBackend>();
            }
            return _backend;
        }

        public DesktopCleanerLoadExtensionsResponse LoadExtensions(DesktopCleanerLoadExtensionsArgs args)
        {
            var response = new DesktopCleanerLoadExtensionsResponse
            {
                Extensions = null,
                Response = EResponse.Ok
            };

            switch (args.ConsolidationType)
            {
                // Documents maps to the Documents list and Images to the Images list;
                // SaveExtensions uses the same mapping.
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

            // Any null result, from the backend or from an unknown type, ends as Failed.
            if (response.Extensions == null)
            {
                response.Response = EResponse.Failed;
            }

            return response;
        }

        public DefaultResponse SaveExtensions(DesktopCleanerSaveExtensionsArgs args)
        {
            // Ok is returned once SetExtensions returns; its outcome is not inspected.
            switch (args.ConsolidationType)
            {
                case DesktopCleanerConsolidationType.Documents:
                    GetBackend().SetExtensions(DesktopCleanerExtension.Documents, args.Extensions);
                    return new DefaultResponse
                    {
                        Response = EResponse.Ok
                    };
                case DesktopCleanerConsolidationType.Images:
                    GetBackend().SetExtensions(DesktopCleanerExtension.Images, args.Extensions);
                    return new DefaultResponse
                    {
                        Response = EResponse.Ok
                    };
                default:
                    return new DefaultResponse
                    {
                        Response = EResponse.Failed
                    };
            }
        }
    }
}
