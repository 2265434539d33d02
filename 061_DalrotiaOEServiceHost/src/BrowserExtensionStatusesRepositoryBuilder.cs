/*
 * Creates a browser-extension statuses repository for each status provider that is a
 * BrowserExtensionConnector and registers it with the global resource provider. Enable covers the
 * providers that already exist as well as those created later, through the
 * ServiceStatusProviderCreated event. Providers of any other type are ignored.
 */
using System.ComponentModel.Composition;
using Dalrotia.OE.BrowserExtension;
using Dalrotia.OE.ServiceHost.AcpMessageRepository;
using Dalrotia.OE.WinCore.AcpMessageProvider;
using Dalrotia.OE.WinCore.Interface;

namespace Dalrotia.OE.ServiceHost
{
    using BrowserExtensionConnector = Dalrotia.OE.BrowserExtension.BrowserExtensionConnector;
    [Export(typeof (IBrowserExtensionStatusesRepositoryBuilder))]
    public class BrowserExtensionStatusesRepositoryBuilder : IBrowserExtensionStatusesRepositoryBuilder
    {
        private readonly IGlobalResourceProvider globalResourceProvider;
        private readonly IServiceStatusProviderContainer serviceStatusProviderContainer;

        [ImportingConstructor]
        public BrowserExtensionStatusesRepositoryBuilder(IGlobalResourceProvider globalResourceProvider,
            IServiceStatusProviderContainer serviceStatusProviderContainer)
        {
            this.globalResourceProvider = globalResourceProvider;
            this.serviceStatusProviderContainer = serviceStatusProviderContainer;
        }

        /// <summary>
        ///     Enables this instance.
        /// </summary>
        public void Enable()
        {
            // The handler is attached before the existing providers are walked and is never
            // detached. Calling Enable a second time therefore adds another handler and registers
            // repositories again for the existing providers.
            serviceStatusProviderContainer.ServiceStatusProviderCreated +=
                (sender, args) => { CreateAndRegisterRepository(args.Value); };
            serviceStatusProviderContainer.GetServiceStatusProviders().ForEach(CreateAndRegisterRepository);
        }

        private void CreateAndRegisterRepository(IServiceStatusProvider statusProvider)
        {
            // The as cast gives null for other provider types and for a null provider, and both
            // are skipped.
            var browserExtensionConnector = statusProvider as BrowserExtensionConnector;
            if (browserExtensionConnector == null)
                return;

            var browserExtensionStatusesRepository = new BrowserExtensionStatusesRepository(
                browserExtensionConnector,
                globalResourceProvider);
            // The repository is not kept in a field here; registering it with the resource
            // provider is the only lasting effect.
            browserExtensionStatusesRepository.RegisterResourceRepository();

        }
    }
}
