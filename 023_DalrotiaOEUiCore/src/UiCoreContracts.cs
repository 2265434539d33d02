// The UI core's window and AOE-call contracts (first commit lacks them); members are those
// the UI classes call.
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Windows.Forms;

namespace Dalrotia.OE.UiCore
{
    /// <summary>The launcher's main web window.</summary>
    public interface ILauncherMainWindow : ILauncherWindow
    {
        Uri LoadedUri { get; }
        IUriHandler UriHandler { get; }
        void Navigate(Uri uri, bool show, bool activate, bool addToHistory);
        void NavigateHome(bool checkUriIsLoaded);
        void Reload();
    }

    /// <summary>Asks the launcher to open an app's own view (POST /views); the tray and the AOE handler call it.</summary>
    public interface IViewsRequester
    {
        void OpenView(string appId, string userSid, Dictionary<string, string> additionalParameters = null, string path = null);
    }

    /// <summary>Opens a URI: the product's own protocols in the launcher, others in the browser.</summary>
    public interface IUriHandler
    {
        bool Handle(Uri uri);
        bool Handle(Uri uri, ILauncherWindow targetWindow);
        bool IsDalrotiaProtocol(Uri uri);
    }

    /// <summary>The commands of aoe:// calls.</summary>
    public enum AoeCommand
    {
        Undefined,
        Close,
        Move,
        Resize,
        Minimize,
        ShowGui,
        OpenMiniGui,
        OpenDashboardUrl,
        LicenseChange,
        AcceptRemote,
        RequestServiceDeployment,
        DeploySpotlight,
        ExecuteSpecialAction
    }

    /// <summary>An AOE call as a page's script sends it: a method name and its parameters.</summary>
    [DataContract]
    public class AoeCallData
    {
        [DataMember(Name = "method")]
        public string Method { get; set; }

        [DataMember(Name = "params")]
        public IDictionary<string, string> Params { get; set; }
    }

    public class IpmClosedEventArgs : EventArgs
    {
        public IpmClosedEventArgs(CloseReason closeReason, string ipmId)
        {
            CloseReson = closeReason;
            IpmId = ipmId;
        }

        public CloseReason CloseReson { get; private set; }

        public string IpmId { get; private set; }
    }
}

namespace Dalrotia.OE.UiCore
{
    using System.Linq;
    using Dalrotia.OE.WinCore.Interface;

    public interface IEmbeddedWebBrowserWindowsManager
    {
        event EventHandler<EventArgs> EmbeddedBrowserWindowActivated;
        void SetMainWindow(ILauncherMainWindow launcherMainWindow);
        void Show(Uri uri, IUriHandler uriHandler, string windowId, WindowPosition windowPosition);
    }

    /// <summary>An aoe:// call that can't be read.</summary>
    public class AoeCommandParseException : Exception
    {
        public AoeCommandParseException(string call, Exception innerException)
            : base("Unable to parse the AOE call " + call, innerException)
        {
        }
    }

    public static class UriParameterExtensions
    {
        /// <summary>The product's own aoe:// links.</summary>
        public static bool IsAoeProtocol(this Uri uri) => string.Equals(uri.Scheme, "aoe", StringComparison.OrdinalIgnoreCase);

        /// <summary>http and https pages.</summary>
        public static bool IsWebPage(this Uri uri) => uri.IsAbsoluteUri && (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps);

        /// <summary>True when uri is address or a page under it (same scheme, host and a path that starts with its path).</summary>
        public static bool StartsWith(this Uri address, Uri uri) => address != null && uri != null
            && address.AbsoluteUri.StartsWith(uri.AbsoluteUri, StringComparison.OrdinalIgnoreCase);

        /// <summary>A request sent without waiting for its reply.</summary>
        public static void DispatchRequestAsync(this Dalrotia.OE.Communicator.Interface.IMessageBroker messageBroker, Dalrotia.OE.WinCore.Interface.Message message)
            => messageBroker.DispatchRequestAsync(message, null, null);

        /// <summary>The query's parameters, unescaped; a name without value maps to an empty string.</summary>
        public static IDictionary<string, string> GetParameters(this Uri uri)
        {
            return uri.Query.TrimStart('?').Split(new[] { '&' }, StringSplitOptions.RemoveEmptyEntries)
                .Select(pair => pair.Split(new[] { '=' }, 2))
                .GroupBy(pair => Uri.UnescapeDataString(pair[0]))
                .ToDictionary(g => g.Key, g => g.Last().Length > 1 ? Uri.UnescapeDataString(g.Last()[1].Replace('+', ' ')) : string.Empty);
        }
    }
}

namespace Dalrotia.OE.UiCore
{
    using System.Collections.Generic;

    /// <summary>Runs a service's install action (the deploy executor: a deploy request for the service).</summary>
    public interface IInstallActionExecutor
    {
        void Execute(string serviceIdentifier, string deploySource);

        void Execute(string serviceIdentifier, string deploySource, IDictionary<string, string> customProperties);
    }
}
