/*
 * Builds a ComputerAndServicesInfo snapshot from the device ID in the shared device information
 * and the current device status read from the injected provider container, and is exported through
 * MEF as the factory implementation.
 */
using System.ComponentModel.Composition;

namespace Dalrotia.OE.ServiceHost
{
    [Export(typeof(IComputerAndServiceInfoFactory))]
    public class ComputerAndServicesInfoFactory : IComputerAndServiceInfoFactory
    {
        private readonly IServiceStatusProviderContainer serviceStatusProviderContainer;

        [ImportingConstructor]
        public ComputerAndServicesInfoFactory(IServiceStatusProviderContainer serviceStatusProviderContainer)
        {
            this.serviceStatusProviderContainer = serviceStatusProviderContainer;
        }

        public ComputerAndServicesInfo CreateComputerAndServicesInfo()
        {
            // A missing device ID becomes an empty string, so DeviceId is never null in the
            // result.
            return new ComputerAndServicesInfo
            {
                DeviceId = WinCore.DeviceInformation.Instance.DeviceId ?? string.Empty,
                Services = serviceStatusProviderContainer.GetDeviceStatus()
            };
        }
    }
}
