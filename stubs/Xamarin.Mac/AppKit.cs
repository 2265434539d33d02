// Stand-in for Xamarin.Mac (macOS frameworks): the AppKit types 003 calls. Windows and views show
// nothing; NSApplication.Main loads Main.storyboard's classes, runs the main queue and terminates
// through the delegate when the last window closes. With no screen here, standard input reaching
// its end stands for the user closing the window. NSWorkspace looks apps up in /Applications.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Xml.Linq;
using Foundation;

namespace AppKit
{
    public enum NSApplicationTerminateReply { Cancel, Now, Later }

    public enum NSWorkspaceLaunchOptions { Default = 0x30000 }

    public class NSApplicationDelegate : NSObject
    {
        public virtual void DidFinishLaunching(NSNotification notification) { }
        public virtual void WillTerminate(NSNotification notification) { }
        public virtual NSApplicationTerminateReply ApplicationShouldTerminate(NSApplication sender) => NSApplicationTerminateReply.Now;
        public virtual bool ApplicationShouldTerminateAfterLastWindowClosed(NSApplication sender) => false;
    }

    public class NSApplication : NSObject
    {
        public static NSApplication SharedApplication { get; private set; }

        public NSApplicationDelegate Delegate { get; set; }

        public NSWindow MainWindow { get; internal set; }

        public static void Init()
        {
            if (SharedApplication != null) throw new InvalidOperationException("Init has already been called.");
            SharedApplication = new NSApplication();
        }

        public static void Main(string[] args)
        {
            var app = SharedApplication;
            var bundle = NSBundle.MainBundle;
            var storyboard = Path.Combine(bundle.ResourcePath, (bundle.InfoDictionary["NSMainStoryboardFile"]?.ToString() ?? "Main") + ".storyboard");
            app.LoadStoryboard(XDocument.Load(storyboard), Assembly.GetEntryAssembly());
            app.Delegate?.DidFinishLaunching(new NSNotification());

            new Thread(() => { while (Console.In.Read() != -1) { } MainLoop.Post(() => app.MainWindow?.Close()); }) { IsBackground = true }.Start();
            MainLoop.Run();
            Environment.Exit(0);
        }

        private void LoadStoryboard(XDocument document, Assembly assembly)
        {
            var elements = document.Descendants().Where(e => e.Attribute("id") != null).ToDictionary(e => (string)e.Attribute("id"));
            object Create(XElement element, params object[] args)
            {
                var name = (string)element.Attribute("customClass");
                var type = assembly.GetTypes().FirstOrDefault(t => t.GetCustomAttribute<RegisterAttribute>()?.Name == name || t.Name == name);
                var instance = Activator.CreateInstance(type, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, args, null);
                foreach (var outlet in element.Descendants("outlet"))
                {
                    var property = type.GetProperty((string)outlet.Attribute("property"), BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                    if (property?.GetCustomAttribute<OutletAttribute>() != null)
                        property.SetValue(instance, Activator.CreateInstance(property.PropertyType));
                }
                return instance;
            }

            foreach (var custom in document.Descendants("customObject").Where(e => e.Attribute("customClass") != null))
            {
                if (Create(custom) is NSApplicationDelegate appDelegate) Delegate = appDelegate;
            }

            var windowElement = elements[(string)document.Root.Attribute("initialViewController")];
            var windowController = (NSWindowController)Create(windowElement, IntPtr.Zero);
            windowController.Window = MainWindow = new NSWindow { Title = (string)windowElement.Element("window")?.Attribute("title") };
            var content = windowElement.Descendants("segue").Select(s => elements[(string)s.Attribute("destination")]).FirstOrDefault();
            if (content != null) ((NSViewController)Create(content, IntPtr.Zero)).ViewDidLoad();
            windowController.WindowDidLoad();
        }

        /// <summary>
        /// Does nothing in this stub, whereas AppKit makes the app active and brings its windows to
        /// the front.
        /// </summary>
        public void ActivateIgnoringOtherApps(bool flag) { }

        internal void Terminate()
        {
            var reply = Delegate?.ApplicationShouldTerminate(this) ?? NSApplicationTerminateReply.Now;
            if (reply == NSApplicationTerminateReply.Now) ReplyToApplicationShouldTerminate(true);
        }

        public void ReplyToApplicationShouldTerminate(bool shouldTerminate)
        {
            if (!shouldTerminate) return;
            Delegate?.WillTerminate(new NSNotification());
            MainLoop.Stop();
        }
    }

    public class NSColor : NSObject
    {
        public static NSColor White { get; } = new NSColor();
    }

    public class NSMenuItem : NSObject { }

    public class NSWindow : NSObject
    {
        public NSColor BackgroundColor { get; set; }
        public string Title { get; set; }

        public void Close()
        {
            var app = NSApplication.SharedApplication;
            // Only the main window is tracked here: closing any other window does nothing, while
            // AppKit closes it and asks the delegate about terminating once the last window is
            // gone.
            if (app.MainWindow != this) return;
            app.MainWindow = null;
            if (app.Delegate?.ApplicationShouldTerminateAfterLastWindowClosed(app) == true) app.Terminate();
        }
    }

    public class NSWindowController : NSObject
    {
        public NSWindowController(IntPtr handle) : base(handle) { }
        public NSWindow Window { get; set; }
        public virtual void WindowDidLoad() { }
    }

    public class NSViewController : NSObject
    {
        public NSViewController(IntPtr handle) : base(handle) { }
        public virtual void ViewDidLoad() { }
    }

    public class NSRunningApplication : NSObject
    {
        internal NSRunningApplication(Process process) { Process = process; }
        internal Process Process { get; }
    }

    public class NSWorkspace : NSObject
    {
        private readonly List<NSDictionary> launched = new List<NSDictionary>();

        public static NSWorkspace SharedWorkspace { get; } = new NSWorkspace();

        /// <summary>The app bundle in /Applications whose Info.plist has this CFBundleIdentifier (case ignored).</summary>
        public NSUrl UrlForApplication(string bundleIdentifier)
        {
            if (!Directory.Exists("/Applications")) return null;
            var app = Directory.GetDirectories("/Applications", "*.app").FirstOrDefault(d =>
                string.Equals(Info(d)?["CFBundleIdentifier"]?.ToString(), bundleIdentifier, StringComparison.OrdinalIgnoreCase));
            return app == null ? null : new NSUrl(new Uri(app).AbsoluteUri);
        }

        private static NSDictionary Info(string app) => NSDictionary.FromFile(Path.Combine(app, "Contents", "Info.plist"));

        /// <summary>Starts the bundle's CFBundleExecutable from Contents/MacOS.</summary>
        public NSRunningApplication LaunchApplication(NSUrl url, NSWorkspaceLaunchOptions options, NSDictionary configuration, out NSError error)
        {
            error = null;
            var info = Info(url.Path);
            try
            {
                // The options and configuration arguments are ignored here, while NSWorkspace
                // applies them to the launch.
                var process = Process.Start(new ProcessStartInfo(Path.Combine(url.Path, "Contents", "MacOS", info?["CFBundleExecutable"]?.ToString() ?? string.Empty)) { UseShellExecute = false });
                var entry = new NSDictionary();
                entry.Set("NSApplicationBundleIdentifier", info?["CFBundleIdentifier"]);
                entry.Set("NSApplicationName", info?["CFBundleName"]);
                lock (launched) launched.Add(entry);
                return new NSRunningApplication(process);
            }
            catch (Exception e) when (e is System.ComponentModel.Win32Exception || e is InvalidOperationException)
            {
                error = new NSError(e.Message);
                return null;
            }
        }

        /// <summary>The apps started through this workspace, as bundle id / name dictionaries.</summary>
        public NSDictionary[] LaunchedApplications
        {
            get { lock (launched) return launched.ToArray(); }
        }
    }
}
