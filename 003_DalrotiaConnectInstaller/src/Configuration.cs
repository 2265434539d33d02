using System;
using Foundation;

namespace Dalrotia.Connect.Installer
{
    /// <summary>
    /// Backend address. The user default "backend_uri" sets it (for example "-backend_uri
    /// http://127.0.0.1:8080" on the command line); the built-in value points at this machine.
    /// </summary>
    public class Configuration
    {
        public static Configuration Current { get; } = new Configuration();

        public Uri BackendUri =>
            new Uri(NSUserDefaults.StandardUserDefaults.StringForKey("backend_uri") ?? "http://127.0.0.1:8080");
    }
}
