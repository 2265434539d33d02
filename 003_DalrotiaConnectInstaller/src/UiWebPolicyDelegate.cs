/*
 * Controls navigation in a WebKit WebView: reloads and other loads proceed, back/forward moves and
 * form submissions are blocked, and clicked links go to a UriHandler instead of loading in the
 * view.
 */
using System;
using WebKit;
using Foundation;

namespace Dalrotia.Connect.Installer
{
	class UiWebPolicyDelegate : WebPolicyDelegate
	{
		private readonly UriHandler uriHandler;

		public UiWebPolicyDelegate(UriHandler uriHandler)
		{
			this.uriHandler = uriHandler;
		}
        
		public override void DecidePolicyForNavigation (WebView webView, NSDictionary actionInformation, NSUrlRequest request, WebFrame frame, NSObject decisionToken)
		{
			var navigationType = (WebNavigationType)(actionInformation [WebActionNavigationTypeKey] as NSNumber).Int32Value;
			switch (navigationType) {
			case WebNavigationType.BackForward: 
			case WebNavigationType.FormSubmitted : 
			case WebNavigationType.FormResubmitted :
				DecideIgnore (decisionToken);
				break;
			case WebNavigationType.LinkClicked:
				var nsurl = actionInformation [WebActionOriginalUrlKey] as NSUrl;
				// The link is passed to uriHandler and the view is told to ignore it, so the page
				// stays put.
				uriHandler.Handle (new Uri (nsurl.AbsoluteString));
				DecideIgnore (decisionToken);
                break;
			case WebNavigationType.Other: 
			case WebNavigationType.Reload :
				DecideUse (decisionToken);
				break;
			default:
				break;
			}
		}

	}
}
