/*
 * Builds a WebsocketChannel for the URI given by the secure URI provider. Its SslProtocol comes
 * from the process-wide ServicePointManager.SecurityProtocol setting.
 */
using System.ComponentModel.Composition;
using Dalrotia.OE.WinCore;

namespace Dalrotia.OE.Communicator {
  [Export(typeof(ISocketProvider))]
  public class SocketProvider : ISocketProvider {
    private readonly ISecureConnectionUriProvider
      secureConnectionUriProvider;

    [ImportingConstructor]
    public SocketProvider(
      ISecureConnectionUriProvider secureConnectionUriProvider) {
      this.secureConnectionUriProvider = secureConnectionUriProvider;
    }

    public ISocketChannel GetSocket() {
      var uri = secureConnectionUriProvider.GetUri();

      if (uri != null) {
        return new WebsocketChannel(uri) {
          SslProtocol =
            SslProtocolsHelper
            .FromSecurityProtocolType(System.Net.ServicePointManager.SecurityProtocol)
        };
      }

      // When the provider gives no URI there is no socket, so callers must handle null.
      return null;
    }
  }
}
