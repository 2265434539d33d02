/*
 * Lets the success page script open an installed app or close the window. ExecuteOpenAction parses
 * the page's string into an AppPrototype, ignoring case, and hands it to OpenActionHandler; a
 * string that does not parse is ignored.
 */
using System;
using AppKit;
using Foundation;
using ObjCRuntime;

namespace Dalrotia.Connect.Installer
{
    public class DeploymentSucceededViewController : NSObject
    {
        private readonly OpenActionHandler openActionHandler;

        public DeploymentSucceededViewController(OpenActionHandler openActionHandler)
        {
            this.openActionHandler = openActionHandler;
        }

        [Export("isSelectorExcludedFromWebScript:")]
        public static bool IsSelectorExcludedFromWebScript(Selector aSelector)
        {
            switch (aSelector.Name)
            {
                case "ExecuteOpenAction:": return false;
                case "CloseWindow": return false;
                default: return true;
            }
        }

        [Export("ExecuteOpenAction:")]
        public void ExecuteOpenAction(NSString appPrototypeString)
        {
            AppPrototype appPrototype;
            // Parsing ignores case, so "Foo" and "foo" resolve to the same member.
            if (Enum.TryParse((string) appPrototypeString, true, out appPrototype))
            {
                openActionHandler.Handle(appPrototype);
            }
        }

        [Export("CloseWindow")]
        public void CloseWindow()
        {
            NSApplication.SharedApplication.MainWindow.Close();
        }
    }
}
