/*
 * Declares a factory that builds a service connector from a service model plus restart, install,
 * open and messaging collaborators, and that looks up connectors by service identifier.
 */
using Dalrotia.OE.Communicator.Interface;
using Dalrotia.OE.WinCore.Interface;

namespace Dalrotia.OE.UiCore
{
    public interface IServiceConnectorFactory
    {
        void CreateServiceConnector(ServiceModel serviceViewModel, IRestartComputerTrigger restartComputerTrigger, IInstallActionHandler installActionHandler, IOpenActionHandler openActionHandler, IMessageBroker messageBroker);

        IServiceConnector GetServiceConnector(string serviceIdentifier);
    }
}
