/*
 * Loads a local ui\index.html page beside the calling assembly into the browser window, then
 * routes any navigation to a Dalrotia-protocol URI to the URI handler instead of the browser.
 */
using System;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using Dalrotia.OE.UiCore;

namespace Dalrotia.OE.Ui
{
    public class WebGuiHost : BaseWebBrowserWindow
    {
        public IUriHandler UriHandler
        {
            get { return base.UriHandler; }
        }

        protected override void LoadContent()
        {
            MoveOffScreen();
            FileInfo fileInfo = new FileInfo(Assembly.GetCallingAssembly().Location);
            string dir = fileInfo.DirectoryName;
            // DirectoryName is null for a root path, and then no page is loaded.
            if (dir != null)
            {
                Uri pageToShow = new Uri(Path.Combine(dir, "ui\\index.html"));
                WebBrowser.Navigate(pageToShow);
            }
        }

        protected override void Navigating(Uri uri, WebBrowserNavigatingEventArgs e)
        {
            if (UriHandler.IsDalrotiaProtocol(uri))
            {
                UriHandler.Handle(uri, this);
                // Cancelling stops the browser from also loading the URI after the handler has
                // run.
                e.Cancel = true;
            }
        }
    }
}
