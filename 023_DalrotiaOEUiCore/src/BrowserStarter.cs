/*
 * Opens a URI in a browser. When the browser path ends with iexplore.exe, it first tries to reuse
 * a visible Internet Explorer window: it navigates that window to the URI in a new tab and brings
 * it forward through the window helper. If the path is another browser, or no such window is
 * found, it passes the path and the absolute URI to the process starter.
 */
using System;
using System.Linq;
using System.Reflection;
using Dalrotia.OE.WinCore;
using Dalrotia.OE.WinCore.Interface;
using Dalrotia.OE.WinCore.Utility;
using SHDocVw;

namespace Dalrotia.OE.UiCore
{
    public class BrowserStarter : IBrowserStarter
    {
        private readonly IWindowHelper windowHelper;
        private readonly IProcessStarter processStarter;

        public BrowserStarter(IWindowHelper windowHelper, IProcessStarter processStarter)
        {
            this.windowHelper = windowHelper;
            this.processStarter = processStarter;
        }

        public void Start(string browserPath, Uri uriToOpen)
        {
            // The suffix check is case-sensitive, so a path ending in IEXPLORE.EXE skips the tab
            // reuse and always starts a new process.
            if (browserPath.EndsWith("iexplore.exe") && OpenIeNewTab(uriToOpen))
            {
                return;
            }

            processStarter.Start(browserPath, uriToOpen.AbsoluteUri);
        }

        private bool OpenIeNewTab(Uri uriToOpen)
        {
            ShellWindows shellWindows = new ShellWindows();

            var ie =
                shellWindows.Cast<InternetExplorer>()
                    .FirstOrDefault(
                        shell => shell.Name.EndsWith("Internet Explorer") && shell.Visible);

            if (ie == null)
            {
                return false;
            }

            object flags = 0x0800; // New tab
            // The window handle is taken before navigating so the same window can be switched to
            // afterwards.
            IntPtr ieHandle = new IntPtr(ie.HWND);
            
            ie.Navigate2(uriToOpen.AbsoluteUri, ref flags, Type.Missing, Type.Missing, Type.Missing);
            this.windowHelper.SwitchToThisWindow(ieHandle, WindowSwitchingMethhod.UseAltTabSequence);

            return true;
        }
    }
}
