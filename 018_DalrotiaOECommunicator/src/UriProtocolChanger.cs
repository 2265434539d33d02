using System;

namespace Dalrotia.OE.Communicator {
  public class UriProtocolChanger {
    public static string WsToWss(string permanentConnectionUrl) {
      string tempURL = permanentConnectionUrl.ToLower();
      if (!tempURL.Contains("ws://") || tempURL.Contains("wss://")) {
        return permanentConnectionUrl;
      }

      int schemeIndex = tempURL.IndexOf("ws://", StringComparison.Ordinal);
      return permanentConnectionUrl.Substring(0, schemeIndex) + "wss://" + permanentConnectionUrl.Substring(schemeIndex + "ws://".Length);
    }

    /// <summary>
    /// This function changes the Uri protocoll to wss (secure websocket connection)
    /// if the protocoll of the given uri is not already wss.
    /// </summary>
    public static Uri WsToWss(Uri uri) { 
      if (!uri.Scheme.Equals("ws", StringComparison.InvariantCultureIgnoreCase))
      {
        return uri;
      }

      // A port of -1 lets UriBuilder drop the old ws default port, so the wss default applies
      // instead.
      var builder = new UriBuilder(uri)
      {
          Scheme = "wss",
          Port = uri.IsDefaultPort ? -1 : uri.Port
      };
      return builder.Uri;
    }
  }
}
