/*
 * Reads the secure backend URI from settings. It returns null when the value is not an absolute
 * URI or fails the IsSecure check.
 */
using System;
using Dalrotia.OE.WinCore;
using System.ComponentModel.Composition;
using Dalrotia.OE.Communicator.Properties;
using Dalrotia.OE.WinCore.Extensions;

namespace Dalrotia.OE.Communicator {
  [Export(typeof(ISecureConnectionUriProvider))]
  public class SecureConnectionUriProvider : ISecureConnectionUriProvider {
    private readonly string backendUriSecure;

    [ImportingConstructor]
    public SecureConnectionUriProvider() :
      this(Settings.Default.BackendURISecure) {
    }

    /// <summary>
    /// This constructor takes the URI string directly instead of reading it from settings.
    /// </summary>
    internal SecureConnectionUriProvider(string backendUriSecure) {
      this.backendUriSecure = backendUriSecure;
    }

    public Uri GetUri() {
      Uri uri;

      if (Uri.TryCreate(backendUriSecure, UriKind.Absolute, out uri) &&
          uri.IsSecure()) {
        return uri;
      }

      return null;
    }
  }
}
