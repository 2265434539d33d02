// Stand-in for Xamarin.Mac (macOS frameworks): the Foundation types 003 calls. Objects are plain
// .NET objects; NSBundle, NSDictionary (plist files) and NSUserDefaults do plain file-system work.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Xml.Linq;

namespace Foundation
{
    [AttributeUsage(AttributeTargets.All)]
    public sealed class ExportAttribute : Attribute
    {
        public ExportAttribute() { }
        public ExportAttribute(string selector) { Selector = selector; }
        public string Selector { get; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class RegisterAttribute : Attribute
    {
        public RegisterAttribute(string name) { Name = name; }
        public string Name { get; }
    }

    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
    public sealed class OutletAttribute : Attribute { }

    public class NSObject : IDisposable
    {
        public NSObject() { }
        /// <summary>
        /// The handle is ignored here; in Xamarin.Mac this constructor binds the managed object to
        /// that native object.
        /// </summary>
        public NSObject(IntPtr handle) { }

        /// <summary>Runs the action on the main run loop (NSApplication.Main) and waits; inline when none runs.</summary>
        public void InvokeOnMainThread(Action action) => MainLoop.Invoke(action);

        protected virtual void Dispose(bool disposing) { }
        public void Dispose() { Dispose(true); }
    }

    /// <summary>The main thread's queue; NSApplication.Main drains it until the app terminates.</summary>
    internal static class MainLoop
    {
        private static readonly BlockingCollection<Action> Queue = new BlockingCollection<Action>();
        private static Thread thread;
        private static bool stopped;

        public static void Invoke(Action action)
        {
            if (thread == null || Thread.CurrentThread == thread) { action(); return; }
            using (var done = new ManualResetEventSlim())
            {
                Queue.Add(() => { try { action(); } finally { done.Set(); } });
                done.Wait();
            }
        }

        public static void Post(Action action) => Queue.Add(action);

        public static void Run()
        {
            thread = Thread.CurrentThread;
            foreach (var action in Queue.GetConsumingEnumerable())
            {
                action();
                if (stopped) break;
            }
            thread = null;
        }

        public static void Stop() => stopped = true;
    }

    public class NSString : NSObject
    {
        private readonly string value;
        public NSString(string value) { this.value = value ?? string.Empty; }
        public override string ToString() => value;
        public override bool Equals(object obj) => obj is NSString other && other.value == value;
        public override int GetHashCode() => value.GetHashCode();
        public static explicit operator string(NSString s) => s?.value;
        public static explicit operator NSString(string s) => s == null ? null : new NSString(s);
    }

    public class NSNumber : NSObject
    {
        private readonly object value;
        public NSNumber(object value) { this.value = value; }
        public int Int32Value => Convert.ToInt32(value);
        public override string ToString() => Convert.ToString(value, System.Globalization.CultureInfo.InvariantCulture);
    }

    public class NSData : NSObject
    {
        internal NSData(byte[] bytes) { Bytes = bytes; }
        internal byte[] Bytes { get; }
        public static NSData FromString(string s) => new NSData(Encoding.UTF8.GetBytes(s ?? string.Empty));
        public override string ToString() => Encoding.UTF8.GetString(Bytes);
    }

    public class NSUrl : NSObject
    {
        private readonly Uri uri;
        public NSUrl(string urlString) { uri = new Uri(urlString, UriKind.RelativeOrAbsolute); }
        public bool IsFileUrl => uri.IsAbsoluteUri && uri.IsFile;
        public string Path => uri.IsAbsoluteUri ? uri.LocalPath : uri.OriginalString;
        public string AbsoluteString => uri.IsAbsoluteUri ? uri.AbsoluteUri : uri.OriginalString;
        public override string ToString() => AbsoluteString;
    }

    public class NSUrlRequest : NSObject
    {
        public NSUrlRequest(NSUrl url) { Url = url; }
        public NSUrl Url { get; }
    }

    public class NSError : NSObject
    {
        internal NSError(string description) { LocalizedDescription = description; }
        public string LocalizedDescription { get; }
    }

    public class NSNotification : NSObject { }

    public class NSArray : NSObject
    {
        internal NSArray(IEnumerable<object> items) { Items = items.ToList(); }
        internal List<object> Items { get; }
        public static NSArray FromStrings(params string[] items) => new NSArray(items.Select(i => (object)new NSString(i)));
        public static NSArray FromObjects(params object[] items) => new NSArray(items);
    }

    public class NSDictionary : NSObject
    {
        private readonly Dictionary<NSObject, NSObject> items = new Dictionary<NSObject, NSObject>();

        public NSDictionary() { }

        public NSObject this[NSObject key] => items.TryGetValue(key, out var value) ? value : null;
        public NSObject this[NSString key] => this[(NSObject)key];
        public NSObject this[string key] => this[new NSString(key)];

        public bool TryGetValue(NSObject key, out NSObject value) => items.TryGetValue(key, out value);

        internal void Set(string key, NSObject value) => items[new NSString(key)] = value;

        /// <summary>Reads an XML property list file; null when it is missing or not a dictionary.</summary>
        public static NSDictionary FromFile(string path)
        {
            if (!File.Exists(path)) return null;
            try
            {
                // Only XML property lists are read: a binary property list, which Foundation also
                // reads, fails to parse as XML here, and the catch below turns that into null.
                return ReadValue(XDocument.Load(path).Root?.Elements().FirstOrDefault()) as NSDictionary;
            }
            catch (System.Xml.XmlException)
            {
                return null;
            }
        }

        private static NSObject ReadValue(XElement e)
        {
            switch (e?.Name.LocalName)
            {
                case "dict":
                    var dict = new NSDictionary();
                    var children = e.Elements().ToList();
                    for (var i = 0; i + 1 < children.Count; i += 2)
                        dict.Set(children[i].Value, ReadValue(children[i + 1]));
                    return dict;
                case "array": return new NSArray(e.Elements().Select(ReadValue));
                case "integer": return new NSNumber(long.Parse(e.Value, System.Globalization.CultureInfo.InvariantCulture));
                case "real": return new NSNumber(double.Parse(e.Value, System.Globalization.CultureInfo.InvariantCulture));
                case "true": return new NSNumber(true);
                case "false": return new NSNumber(false);
                case "data": return new NSData(Convert.FromBase64String(e.Value.Trim()));
                case null: return null;
                // Any other element, a date included, becomes an NSString of its text, where
                // Foundation would give an NSDate for a date.
                default: return new NSString(e.Value);
            }
        }
    }

    public class NSBundle : NSObject
    {
        private NSDictionary infoDictionary;

        public static NSBundle MainBundle { get; } = new NSBundle();

        /// <summary>The program's folder stands for the bundle's Contents/Resources.</summary>
        public string ResourcePath => AppDomain.CurrentDomain.BaseDirectory.TrimEnd(System.IO.Path.DirectorySeparatorChar);

        /// <summary>Info.plist beside the program.</summary>
        public NSDictionary InfoDictionary =>
            infoDictionary ?? (infoDictionary = NSDictionary.FromFile(System.IO.Path.Combine(ResourcePath, "Info.plist")) ?? new NSDictionary());
    }

    public class NSUserDefaults : NSObject
    {
        public static NSUserDefaults StandardUserDefaults { get; } = new NSUserDefaults();

        /// <summary>
        /// Argument domain first ("-key value" on the command line), then the app's preferences file
        /// ~/Library/Preferences/&lt;CFBundleIdentifier&gt;.plist.
        /// </summary>
        public string StringForKey(string defaultName)
        {
            var args = Environment.GetCommandLineArgs();
            for (var i = 0; i + 1 < args.Length; i++)
            {
                if (args[i] == "-" + defaultName && !args[i + 1].StartsWith("-", StringComparison.Ordinal))
                    return args[i + 1];
            }

            // Unlike NSUserDefaults, this stub never searches the global domain or registered
            // defaults; only the app's own preferences file is read after the arguments.
            var bundleId = NSBundle.MainBundle.InfoDictionary["CFBundleIdentifier"]?.ToString();
            var home = Environment.GetEnvironmentVariable("HOME");
            if (string.IsNullOrEmpty(bundleId) || string.IsNullOrEmpty(home)) return null;
            var preferences = NSDictionary.FromFile(Path.Combine(home, "Library", "Preferences", bundleId + ".plist"));
            return preferences?[defaultName]?.ToString();
        }
    }
}
