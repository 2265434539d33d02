/*
 * Carries a new browser window's address, parsed from text into a Uri on construction.
 */
using System;

namespace Dalrotia.OE.MiniGui
{
    public class NewWebBrowserWindowEventArgs : EventArgs
    {
        public NewWebBrowserWindowEventArgs(string url)
        {
            this.Uri = new Uri(url);
        }

        public Uri Uri { get; set; }
    }
}
