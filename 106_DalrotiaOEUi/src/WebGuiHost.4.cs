/*
 * Hosts a browser window that, when its content loads, moves itself off screen and shows a fixed
 * inline HTML page, and makes the base window's URI handler publicly readable.
 */
using System;
using System.Windows.Forms;
using Dalrotia.OE.UiCore;

namespace Dalrotia.OE.Ui
{
	public class WebGuiHost : BaseWebBrowserWindow
	{
		/// <summary>
		/// Read-only public access to the base class's handler, so outside code can reach it; this
		/// class offers no setter.
		/// </summary>
		public IUriHandler UriHandler
		{
			get { return base.UriHandler; }
		}

		protected override void LoadContent()
		{
			// Called before navigation, so the window is repositioned before the page starts
			// loading.
			MoveOffScreen();
			// The X-UA-Compatible tag with IE=EDGE asks Internet Explorer-based rendering to use
			// its newest document mode. The body is fixed at 392 by 460 pixels with overflow
			// hidden, so anything outside that box is clipped.
			WebBrowser.NavigateToString("<!DOCTYPE html> \r\n                                                " +
			                            "<html> \r\n" +
			                            "                                                    <head> \r\n" +
			                            "                                                        <meta http-equiv=\"X-UA-Compatible\" content=\"IE=EDGE\" /> \r\n" +
			                            "                                                        <title>Test</title> \r\n" +
			                            "                                                    </head> \r\n" +
			                            "                                                    <body style=\"width: 392px; height: 460px; border: 1px solid #E1D8D8; margin: 10px auto 0 auto;border-radius: 4px; overflow: hidden\"> \r\n" +
			                            "                                                        <div>Hello From the new Ui</div> \r\n" +
			                            "                                                    </body> \r\n" +
			                            "                                                </html>");
		}

		protected override void Navigating(Uri uri, WebBrowserNavigatingEventArgs e)
		{
		}
	}
}
