/*
 * Creates a service connector from a service view model, restart, install and open handlers, and a
 * message broker, and returns a connector by service identifier.
 */
using Dalrotia.OE.UiCore;
using Dalrotia.OE.WinCore;

namespace Dalrotia.OE.MiniGui
{
    public interface IServiceConnectorFactory
    {
        IServiceConnector CreateServiceConnector(ServiceViewModel serviceViewModel,
                                                 IRestartComputerTrigger restartComputerTrigger,
                                                 IInstallActionHandler installActionHandler,
                                                 IOpenActionHandler openActionHandler,
                                                 Communicator.Interface.IMessageBroker messageBroker);

        /// <summary>
        /// Takes a plain string service identifier rather than a view model.
        /// </summary>
        IServiceConnector GetServiceConnector(string serviceIdentifier);
    }
}
