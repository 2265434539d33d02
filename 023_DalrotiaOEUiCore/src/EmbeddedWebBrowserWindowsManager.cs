/*
 * Keeps at most one embedded browser window per window id. An open window is reused for a new URI;
 * otherwise a new one is created with its own document reader, ready indicator and scripting
 * handler. Windows leave the map when closed, and their activation is relayed as
 * EmbeddedBrowserWindowActivated. The manager also answers pending-update messages by asking the
 * updater to deny the update while the main launcher window or any embedded window is visible.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Dalrotia.Acp;
using Dalrotia.OE.Communicator.Interface;
using Dalrotia.OE.WinCore;
using Dalrotia.OE.WinCore.AcpMessageProvider;
using Dalrotia.OE.WinCore.Interface;
using Dalrotia.OE.WinCore.Utility;


namespace Dalrotia.OE.UiCore
{
    public class EmbeddedWebBrowserWindowsManager : IEmbeddedWebBrowserWindowsManager
    {
        public event EventHandler<EventArgs> EmbeddedBrowserWindowActivated;
        private readonly IAcpMessageBroker acpMessageBroker;
        private readonly IMessageBroker messageBroker;
        /// <summary>
        /// Not readonly because SetMainWindow replaces it. New windows and the pending-update check
        /// always read the current value.
        /// </summary>
        private ILauncherMainWindow launcherMainWindow;
        /// <summary>
        /// Keyed by window id; a null id is stored under the empty string.
        /// </summary>
        private readonly Dictionary<string, EmbeddedWebBrowserWindow> openedWindows = new Dictionary<string, EmbeddedWebBrowserWindow>();

        public EmbeddedWebBrowserWindowsManager(IMessageBroker messageBroker, IAcpMessageBroker acpMessageBroker, ILauncherMainWindow launcherMainWindow)
        {
            this.acpMessageBroker = acpMessageBroker;
            this.launcherMainWindow = launcherMainWindow;
            this.messageBroker = messageBroker;
            RegisterMessages();
        }

        public void SetMainWindow(ILauncherMainWindow launcherMainWindow)
        {
            this.launcherMainWindow = launcherMainWindow;
            // Iterates a list copy of the entries, so the loop does not enumerate the dictionary
            // directly.
            this.openedWindows
                .ToList()
                .ForEach(w => w.Value.SetMainWindow(launcherMainWindow));
        }

        public void Show(Uri uri, IUriHandler uriHandler, string windowId, WindowPosition windowPosition)
        {
            // A null id maps to the empty string, so all callers that pass no id share one window.
            windowId = windowId ?? String.Empty;
            EmbeddedWebBrowserWindow foundWindow;
            if (this.openedWindows.TryGetValue(windowId, out foundWindow))
            {
                // An open window with this id only reloads. The uriHandler and windowPosition
                // passed to this call are not used.
                foundWindow.LoadContent(uri);
                return;
            }
            
            var newWindow = new EmbeddedWebBrowserWindow(uri, uriHandler, new HtmlDocumentReader(), new LauncherReadyInidicator(), CreateScriptingCommandHandler(uriHandler), this.launcherMainWindow);
            // The lambda captures the normalized id, so closing removes exactly this entry. A
            // later Show with the same id then creates a fresh window.
            newWindow.Closed += (sender, args) => this.openedWindows.Remove(windowId);
            this.openedWindows.Add(windowId, newWindow);
            // Shown with a zero delay at the requested position.
            newWindow.Show(TimeSpan.Zero, windowPosition);
            newWindow.Activated += OnActivated;
        }
        
        private IEmbeddedWebBrowserScriptingCommandHandler CreateScriptingCommandHandler(IUriHandler uriHandler)
        {
            // Each window gets its own handler, with a SynchronizedAcpRequester wrapping the
            // shared ACP broker.
            return new EmbeddedWebBrowserScriptingCommandHandler(uriHandler, new SynchronizedAcpRequester(acpMessageBroker), this.acpMessageBroker, new RegistryAccess());
        }

        private void OnActivated(object sender, EventArgs eventArgs)
        {
            // Activations from any other sender type are ignored.
            if (!(sender is EmbeddedWebBrowserWindow))
            {
                return;
            }
            
            EmbeddedBrowserWindowActivated.SafeInvoke(this, EventArgs.Empty);
        }

        private void RegisterMessages()
        {
            messageBroker.RegisterMessageHandler((message, session, acl)  =>
            {
                // The main window is checked first, so when both kinds are visible only one deny
                // request is sent, with the main-window reason.
                if (this.launcherMainWindow.IsVisible)
                {
                    SendDenyUpdateEvent("Connect client window is visible");
                    return;
                }

                // If neither the main window nor any embedded window is visible, no reply is sent
                // at all.
                if (this.openedWindows.Any(item => item.Value.IsVisible))
                {
                    SendDenyUpdateEvent("Embedded browser window is visible");
                }
            }, "UPDATER.PENDING_UPDATE");
        }

        private void SendDenyUpdateEvent(string reason)
        {
            var message = Message.CreateRequest("UPDATER.DENY_UPDATE", new DenyUpdatePayload()
            {
                Reason = reason
            });

            // Dispatched without waiting for the result, so the message handler returns at once.
            this.messageBroker.DispatchRequestAsync(message);
        }
    }
}
