// The tray's factory of in-product message windows (SystrayIcon imports its Factories namespace
// and creates it; the first commit lacks it).
using Dalrotia.OE.UiCore;
using Dalrotia.OE.WinCore;
using Dalrotia.OE.WinCore.Interface;

namespace Dalrotia.OE.Systray.Factories
{
    /// <summary>In-product message windows, shown on the main window's side and counted when shown.</summary>
    public class IpmWindowFactory : IIpmWindowFactory
    {
        private readonly IUriHandler uriHandler;
        private readonly ILauncherMainWindow launcherMainWindow;
        private readonly IIpmCounter ipmCounter;

        public IpmWindowFactory(IUriHandler uriHandler, ILauncherMainWindow launcherMainWindow, IIpmCounter ipmCounter)
        {
            this.uriHandler = uriHandler;
            this.launcherMainWindow = launcherMainWindow;
            this.ipmCounter = ipmCounter;
        }

        public IIpmWindow CreateIpmWindow(string ipmId, string html, string campaignId, string category)
        {
            return new IpmWindow(ipmId, html, campaignId, category, uriHandler, new HtmlDocumentReader(), new LauncherReadyInidicator(),
                new ScriptingCommandHandler(uriHandler, new RegistryAccess()), launcherMainWindow, ipmCounter);
        }
    }
}
