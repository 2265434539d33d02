using System;
using System.Linq;

namespace Dalrotia.Connect.Installer
{
    /// <summary>
    /// Reads the "-name=value" arguments the installer passes to its elevated runs; quotes around
    /// a value are removed. Each method returns null when its argument is absent.
    /// </summary>
    public static class CommandLineParser
    {
        public static string ParseInstallPath(string[] args) => Parse(args, "install");
        public static string ParseChannel(string[] args) => Parse(args, "channel");
        public static string ParseCommand(string[] args) => Parse(args, "command");
        public static string ParseSource(string[] args) => Parse(args, "source");
        public static string ParseDestination(string[] args) => Parse(args, "destination");
        public static string ParseProperty(string[] args) => Parse(args, "property");

        private static string Parse(string[] args, string name)
        {
            var prefix = $"-{name}=";
            var arg = args?.FirstOrDefault(a => a.StartsWith(prefix, StringComparison.Ordinal));
            return arg?.Substring(prefix.Length).Trim('"');
        }
    }
}
