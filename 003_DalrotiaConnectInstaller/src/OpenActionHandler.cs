/*
 * Opens an installed app chosen by its AppPrototype and records the click. Handle resolves the
 * prototype to an IAppInfo and asks NSWorkspace for the app's location by bundle id. It then
 * launches the app either through NSWorkspace or, in the antivirus case, by starting the bundle's
 * Dalrotia executable as a plain process. A tracking event follows the launch.
 */
using System.Collections.Generic;
using System.Diagnostics;
using AppKit;
using Dalrotia.Connect.Installer.Deployment;
using Dalrotia.Connect.Installer.Deployment.App;
using Foundation;
using Dalrotia.Connect.Installer.Telemetry;

namespace Dalrotia.Connect.Installer
{
    public class OpenActionHandler
    {
        public void Handle(AppPrototype appPrototype)
        {
            var appInfo = AppInfo.CreateFromPrototype(appPrototype) as IAppInfo;
            // Nothing is launched or tracked when the prototype yields no IAppInfo or no
            // application is registered for its bundle id.
            if (appInfo == null) return;

            var url = NSWorkspace.SharedWorkspace.UrlForApplication(appInfo.BundleId);
            if (url == null)
            {
                return;
            }

            // When a different app shares the antivirus bundle id, its binary is started directly
            // so the one named "Dalrotia" runs.
            if (appPrototype == AppPrototype.Antivirus && IsOtherApplicationRunningFromAppBundle(appInfo.BundleId, "Dalrotia"))
            {
                StartAppProcess(url.Path.RemoveDirectorySeparator() + "/Contents/MacOS/Dalrotia");
            }
            else
            {
                StartApp(url);
            }

            Tracker.Instance.TrackEventAsync("Connect App Click", new Dictionary<string, object>()
            { 
                {"App", appPrototype},
                {"State", "Active"},
                {"Command", "Open"}
            });
        }

        private NSRunningApplication StartApp(NSUrl url)
        {
            NSError error;
            // Launches with default options and an empty configuration dictionary.
            return NSWorkspace.SharedWorkspace.LaunchApplication(url,
                NSWorkspaceLaunchOptions.Default,
                new NSDictionary(),
                out error);
        }

        private bool IsOtherApplicationRunningFromAppBundle(string bundleId, string appName)
        {
            // Scans the launched-application dictionaries for entries with the given bundle id;
            // any such entry with no name or a different name gives true, so the id running under
            // another name returns true, while no match, or matches all named appName, returns
            // false.
            var apps = NSWorkspace.SharedWorkspace.LaunchedApplications;
            var idKey = new NSString("NSApplicationBundleIdentifier");
            var nameKey = new NSString("NSApplicationName");
            foreach (var app in apps)
            {
                NSObject existingBundleId;
                if (!app.TryGetValue(idKey, out existingBundleId)) continue;
                if (existingBundleId.ToString() != bundleId) continue;
                NSObject name;
                if (!app.TryGetValue(nameKey, out name)) return true;
                if (name.ToString() != appName) return true;
            }
            return false;
        }

        private void StartAppProcess(string path)
        {
            var info = new ProcessStartInfo {UseShellExecute = false, FileName = path};
            new Process {StartInfo = info}.Start();
        }

    }
}
