// Stand-in for Xamarin.Mac (macOS frameworks): the WebKit types 003 calls. The web view shows
// nothing and runs no script: it keeps the objects handed to script and the last page requested.
using System.Collections.Generic;
using AppKit;
using Foundation;

namespace WebKit
{
    public delegate NSMenuItem[] WebViewGetContextMenuItems(WebView sender, NSDictionary forElement, NSMenuItem[] defaultMenuItems);

    public enum WebNavigationType { LinkClicked, FormSubmitted, BackForward, Reload, FormResubmitted, Other }

    public interface IWebFrameLoadDelegate { }

    public class WebScriptObject : NSObject
    {
        private readonly Dictionary<NSString, NSObject> values = new Dictionary<NSString, NSObject>();

        public void SetValueForKey(NSObject value, NSString key) => values[key] = value;

        /// <summary>No script engine here: nothing is called and the result is null.</summary>
        public NSObject CallWebScriptMethod(string name, NSObject[] arguments) => null;
    }

    public class WebFrame : NSObject
    {
        public NSUrlRequest Request { get; private set; }
        public void LoadRequest(NSUrlRequest request) => Request = request;
    }

    public class WebView : NSObject
    {
        public WebViewGetContextMenuItems UIGetContextMenuItems { get; set; }
        public bool DrawsBackground { get; set; }
        public IWebFrameLoadDelegate FrameLoadDelegate { get; set; }
        public WebPolicyDelegate PolicyDelegate { get; set; }
        public WebScriptObject WindowScriptObject { get; } = new WebScriptObject();
        public WebFrame MainFrame { get; } = new WebFrame();
    }

    public class WebPolicyDelegate : NSObject
    {
        public static NSString WebActionNavigationTypeKey { get; } = new NSString("WebActionNavigationTypeKey");
        public static NSString WebActionOriginalUrlKey { get; } = new NSString("WebActionOriginalURLKey");

        public virtual void DecidePolicyForNavigation(WebView webView, NSDictionary actionInformation, NSUrlRequest request, WebFrame frame, NSObject decisionToken) { }

        public static void DecideUse(NSObject decisionToken) { }
        public static void DecideIgnore(NSObject decisionToken) { }
    }
}
