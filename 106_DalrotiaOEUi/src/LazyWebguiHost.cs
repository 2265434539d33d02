/*
 * Wraps the browser-based launcher window so that the heavier WebGuiHost is built only when first
 * needed. State queries and most commands answer with defaults, or do nothing, until the host
 * exists. Show, Restore, SetWindowPlacement, Handle and Preload force its creation. Events from
 * the host are relayed through this wrapper's own events, so listeners can subscribe before the
 * window exists.
 */
namespace Dalrotia.OE.Ui
{
    using System;
    using Dalrotia.Acp;
    using Dalrotia.Acp.Common.Serialization;
    using Dalrotia.OE.UiCore;
    using Dalrotia.OE.WinCore;
    using Dalrotia.OE.WinCore.AcpMessageProvider;
    using Dalrotia.OE.WinCore.Interface;
    using Dalrotia.OE.WinCore.Utility;

    public class LazyWebguiHost : ILauncherMainWindow
    {
        private readonly IAcpMessageBroker acpMessageBroker;
        private readonly IUriHandler uriHandler;
        private readonly ISynchronizedAcpRequester synchronizedAcpRequester;
        private readonly IAppEventsSender appEventsSender;
        /// <summary>
        /// Holds the window until first access of Value, which runs CreateHost; IsValueCreated lets
        /// members avoid triggering it.
        /// </summary>
        private readonly Dalrotia.OE.WinCore.Lazy<WebGuiHost> webGuiHost;
        /// <summary>
        /// Set only by Navigate before the host exists. Only the last such URI is kept and passed
        /// to the new host as its start address.
        /// </summary>
        private Uri uriToLoad;

        public LazyWebguiHost(
            IAcpMessageBroker acpMessageBroker,
            IUriHandler uriHandler,
            ISynchronizedAcpRequester synchronizedAcpRequester,
            IAppEventsSender appEventsSender)
        {
            this.acpMessageBroker = acpMessageBroker;
            this.uriHandler = uriHandler;
            this.synchronizedAcpRequester = synchronizedAcpRequester;
            this.appEventsSender = appEventsSender;

            this.webGuiHost = new Dalrotia.OE.WinCore.Lazy<WebGuiHost>(this.CreateHost);
        }

        public event EventHandler Closed;

        public event EventHandler Activated;

        public event EventHandler GuiOpened;

        public event EventHandler GuiClosed;

        public IAppEventsSender AppEventsSender => this.appEventsSender;

        /// <summary>
        /// Defaults returned before creation: null URI, not visible, not minimized, position 0,0,
        /// and size 720x560.
        /// </summary>
        public Uri LoadedUri => this.webGuiHost.IsValueCreated ? this.webGuiHost.Value.LoadedUri : null;

        public bool IsVisible => this.webGuiHost.IsValueCreated && this.webGuiHost.Value.IsVisible;

        public bool IsMinimized => this.webGuiHost.IsValueCreated && this.webGuiHost.Value.IsMinimized;

        /// <summary>
        /// Reading Handle creates the host if it does not exist yet.
        /// </summary>
        public IntPtr Handle => this.webGuiHost.Value.Handle;

        public IUriHandler UriHandler => this.uriHandler;

        public int Top => this.webGuiHost.IsValueCreated ? this.webGuiHost.Value.Top : 0;

        public int Left => this.webGuiHost.IsValueCreated ? this.webGuiHost.Value.Left : 0;

        /// <summary>
        /// 720 and 560 match the size passed in CreateHost, so both values must change together.
        /// </summary>
        public int Width => this.webGuiHost.IsValueCreated ? this.webGuiHost.Value.Width : 720;

        public int Height => this.webGuiHost.IsValueCreated ? this.webGuiHost.Value.Height : 560;

        /// <summary>
        /// One RegistryAccess instance is shared by the command handler and the JavaScript
        /// detector.
        /// </summary>
        private WebGuiHost CreateHost()
        {
            var registryAccess = new RegistryAccess();
            var directoryView = new DirectoryView();
            var host = new WebGuiHost(
                this.uriHandler,
                new WebGuiHostScriptingCommandHandler(
                    this.uriHandler,
                    this.acpMessageBroker,
                    registryAccess,
                    directoryView,
                    this.synchronizedAcpRequester,
                    this.appEventsSender),
                new RsaUiSignatureValidator(OeMixpanelEventTracker.Instance),
                new JavaScriptDetector(registryAccess, Microsoft.Win32.RegistryHive.CurrentUser),
                new OneShotTimer(),
                new System.Drawing.Size(720, 560),
                this.uriToLoad,
                this.AppEventsSender);

            // The relayed events keep the host as sender, so handlers receive the WebGuiHost and
            // not this wrapper.
            host.GuiOpened += (sender, args) => this.GuiOpened.SafeInvoke(sender, args);
            host.GuiClosed += (sender, args) => this.GuiClosed.SafeInvoke(sender, args);
            host.Closed += (sender, args) => this.Closed.SafeInvoke(sender, args);
            host.Activated += (sender, args) => this.Activated.SafeInvoke(sender, args);

            return host;
        }

        public void SetMainWindow(ILauncherMainWindow launcherMainWindow)
        {
            if (this.webGuiHost.IsValueCreated)
            {
                this.webGuiHost.Value.SetMainWindow(launcherMainWindow);
            }
        }

        public void Hide()
        {
            if (this.webGuiHost.IsValueCreated)
            {
                this.webGuiHost.Value.Hide();
            }
        }

        public void Close()
        {
            if (this.webGuiHost.IsValueCreated)
            {
                this.webGuiHost.Value.Close();
            }
        }

        public void Show()
        {
            this.webGuiHost.Value.Show();
        }

        public void Minimize()
        {
            if (this.webGuiHost.IsValueCreated)
            {
                this.webGuiHost.Value.Minimize();
            }
        }

        public void Restore()
        {
            this.webGuiHost.Value.Restore();
        }

        public void SetWindowPlacement(int width, int height)
        {
            this.webGuiHost.Value.SetWindowPlacement(width, height);
        }

        public void Reload()
        {
            if (this.webGuiHost.IsValueCreated)
            {
                this.webGuiHost.Value.Reload();
            }
        }

        /// <summary>
        /// Builds the window ahead of time without showing it; if the host already exists, this
        /// does nothing.
        /// </summary>
        public void Preload()
        {
            if (!this.webGuiHost.IsValueCreated)
            {
                // ReSharper disable once UnusedVariable : we want the object to be created.
#pragma warning disable 168
                var host = this.webGuiHost.Value;
#pragma warning restore 168
            }
        }

        public void NavigateHome(bool checkUriIsLoaded)
        {
            if (this.webGuiHost.IsValueCreated)
            {
                this.webGuiHost.Value.NavigateHome(checkUriIsLoaded);
            }
        }

        /// <summary>
        /// Before creation, the three flags are dropped and only the URI is remembered for the
        /// host's start page.
        /// </summary>
        public void Navigate(Uri navigatedUri, bool checkUriIsLoaded, bool showSpinningWheelDuringLoading, bool bringUiToForeground)
        {
            if (this.webGuiHost.IsValueCreated)
            {
                this.webGuiHost.Value.Navigate(navigatedUri, checkUriIsLoaded, showSpinningWheelDuringLoading, bringUiToForeground);
            }
            else
            {
                this.uriToLoad = navigatedUri;
            }
        }
    }
}
