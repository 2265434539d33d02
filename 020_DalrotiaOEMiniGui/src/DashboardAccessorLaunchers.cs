// What the MiniGui's DashboardAccessor creates and the first commit lacks (UriLauncherFactory,
// EmbeddedWebBrowserWindowsManager), and the form the tray (081) creates it in: over the UI core's URI opener.
using System;
using System.Diagnostics;
using Dalrotia.OE.Communicator.Interface;
using Dalrotia.OE.UiCore;
using Dalrotia.OE.WinCore;
using Dalrotia.OE.WinCore.Interface;
using Dalrotia.OE.WinCore.Utility;

namespace Dalrotia.OE.MiniGui
{
    /// <summary>The tray's dashboard accessor: pages open through the tray's URI opener (embedded ones in its browser windows).</summary>
    public partial class DashboardAccessor : UiCore.IDashboardAccessor
    {
        public DashboardAccessor(ICommunicatorClientProxy communicatorProxy, IUriOpener uriOpener)
            : this(UriLauncherFactory.Create(), new EmbeddedWebBrowserWindowsManager(uriOpener), new LauncherReadyInidicator())
        {
            Initialize(communicatorProxy);
            instance = instance ?? this;
        }

        void UiCore.IDashboardAccessor.OpenDashboard(WinCore.Interface.OpenDashboardParameters parameters) => OpenDashboard(parameters);
    }

    /// <summary>Shows "embedded" pages through the UI core's URI opener; without one (no tray UI), in the user's browser.</summary>
    public class EmbeddedWebBrowserWindowsManager : IEmbeddedWebBrowserWindowsManager
    {
        private readonly IUriOpener uriOpener;

        public EmbeddedWebBrowserWindowsManager(IUriOpener uriOpener = null)
        {
            this.uriOpener = uriOpener;
        }

        public void Initialize(ICommunicatorClientProxy communicatorProxy)
        {
        }

        public void Show(Uri uri, IUriHandler uriHandler, string windowId)
        {
            if (uriOpener != null)
                uriOpener.OpenUri(uri.AbsoluteUri, "embedded", windowId, default(WindowPosition));
            else
                UriLauncherFactory.Create().OpenSecureWebPage(uri);
        }
    }

    public static class UriLauncherFactory
    {
        public static IUriLauncher Create()
        {
            return new ShellUriLauncher(new ProcessStarter());
        }

        /// <summary>Opens web pages in the user's default browser (https only) and local pages with their shell handler.</summary>
        private sealed class ShellUriLauncher : IUriLauncher
        {
            private readonly IProcessStarter processStarter;

            public ShellUriLauncher(IProcessStarter processStarter)
            {
                this.processStarter = processStarter;
            }

            public void OpenSecureWebPage(Uri uriToOpen)
            {
                if (uriToOpen.Scheme != Uri.UriSchemeHttps)
                {
                    throw new ArgumentException("Only https pages are opened: " + uriToOpen, "uriToOpen");
                }

                processStarter.Start(new ProcessStartInfo(uriToOpen.AbsoluteUri) { UseShellExecute = true });
            }

            public void OpenLocalWebPage(Uri uriToOpen)
            {
                processStarter.Start(new ProcessStartInfo(uriToOpen.AbsoluteUri) { UseShellExecute = true });
            }
        }
    }
}
