/*
 * Shared helpers for the firewall manager. They cover a line-based named-pipe client with a probe
 * for the launcher's pipe, and plain data types for notifications and help tables. Other helpers
 * check user-typed ports and addresses, turn files into icon images, resolve indirect resource
 * strings, list start-menu programs, check a publisher signature, call the update bridge over JSON
 * and register scheduled tasks. Almost every method catches all exceptions and returns null, false
 * or its unchanged input, so callers must test return values instead of expecting exceptions. The
 * pipe name and the bridge URL fall back to ProductSettings.Instance.Entity when no explicit value
 * is passed.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.IO.Pipes;
using System.Linq;
using System.Net;
using System.Runtime.InteropServices;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;
using System.Security.Cryptography.X509Certificates;
using System.Security.Principal;
using System.Text;
using Dalrotia.FirewallManager.Core.FirewallProduct;

namespace Dalrotia.Shared.Core
{
    /// <summary>A message channel to a local pipe server: one UTF-8 line out, one line back.</summary>
    public class NamedPipeClient
    {
        /// <summary>
        /// Only the pipe name is kept; the server is always looked up on the local machine (".").
        /// </summary>
        private readonly string _pipeName;

        public NamedPipeClient(string pipeName)
        {
            _pipeName = pipeName;
        }

        /// <summary>Returns the reply, an empty string when none is awaited, or null on failure.</summary>
        public string SendMessage(string message, bool waitForResponse = true)
        {
            try
            {
                // Each call opens and closes its own connection, so the server sees a new client
                // for every message.
                using (var pipe = new NamedPipeClientStream(".", _pipeName, PipeDirection.InOut))
                {
                    // Waits at most 2000 ms for the server. A timeout lands in the catch below, so
                    // it cannot be told apart from any other failure.
                    pipe.Connect(2000);
                    // UTF8Encoding(false) writes no byte-order mark, so the server's line starts
                    // with the message itself. AutoFlush pushes the line out before the read
                    // below; without it both ends would wait on each other.
                    var writer = new StreamWriter(pipe, new UTF8Encoding(false)) { AutoFlush = true };
                    writer.WriteLine(message);
                    // ReadLine blocks until the server sends a newline. It gives null if the
                    // server closes without replying, which then looks the same as a failure. The
                    // empty string lets callers that need no reply tell success from null.
                    return waitForResponse ? new StreamReader(pipe, Encoding.UTF8).ReadLine() : string.Empty;
                }
            }
            catch (Exception)
            {
                return null;
            }
        }
    }

    /// <summary>The launcher's pipe, named in the product settings.</summary>
    public class NamedPipeToLauncher
    {
        public static readonly string[] LauncherCommands = { "OPEN.ACCOUNT" };

        public static NamedPipeToLauncher Instance { get; } = new NamedPipeToLauncher();

        /// <summary>Null when no pipe name is set or the launcher's pipe is not there.</summary>
        public NamedPipeClient GetNamedPipeToLauncher(string pipeName = null)
        {
            // Only a null argument falls back to the setting. An explicit empty string is kept and
            // rejected just below.
            pipeName = pipeName ?? ProductSettings.Instance.Entity.LauncherPipeName;
            if (string.IsNullOrEmpty(pipeName))
            {
                return null;
            }

            try
            {
                // The probe connects and disconnects at once, so the launcher's server sees one
                // connection that sends nothing. The returned client reconnects for every message,
                // so the launcher may have gone by then, and SendMessage then returns null.
                using (var probe = new NamedPipeClientStream(".", pipeName, PipeDirection.InOut))
                {
                    probe.Connect(1000);
                }
                return new NamedPipeClient(pipeName);
            }
            catch (Exception)
            {
                return null;
            }
        }
    }
}

namespace Dalrotia.Shared.Core.DataTypes
{
    public enum EMessageType { MessageInfo, MessageSuccess, MessageWarning, MessageError }

    public class TimedNotification
    {
        public EMessageType Type { get; set; }
        public string Text { get; set; }
        public string ResourceId { get; set; }
        public string UniqueId { get; set; }
        public int Time { get; set; }
    }

    public class OnScreenHelpDataTable
    {
        public List<StringTableHelpPath> helpPath { get; set; }

        public class StringTableHelpPath
        {
            public string pathId { get; set; }
            public List<object> pathValues { get; set; }
        }
    }
}

namespace Dalrotia.Shared.Core.Extensions
{
    /// <summary>
    /// ToStringArray turns each item of an object[] into its ToString (null items stay null),
    /// passes a string[] through as is, and gives null for anything else, null included.
    /// ConvertStringToIntArray also splits on ';' and space, so "80;x 443" gives {80, 443}, and
    /// null gives an empty array.
    /// </summary>
    public static class StringExtensions
    {
        /// <summary>The COM firewall hands interfaces over as an object holding a string array.</summary>
        public static string[] ToStringArray(object value) =>
            value is object[] items ? items.Select(i => i?.ToString()).ToArray() : value as string[];

        /// <summary>"5157, 5152" gives {5157, 5152}; parts that are not numbers are skipped.</summary>
        public static int[] ConvertStringToIntArray(this string value) =>
            (value ?? string.Empty).Split(new[] { ',', ';', ' ' }, StringSplitOptions.RemoveEmptyEntries)
                .Select(s => int.TryParse(s, out var n) ? (int?)n : null).Where(n => n.HasValue).Select(n => n.Value).ToArray();

        public static bool IsUrl(this string value) =>
            Uri.TryCreate(value, UriKind.Absolute, out var uri) && (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps);
    }
}

namespace Dalrotia.Shared.Core.Utils
{
    public static class Misc
    {
        /// <summary>
        /// Standard 36-character hyphenated form.
        /// </summary>
        public static string NewGuid() => Guid.NewGuid().ToString();

        public static string GetOsVersion() => Environment.OSVersion.Version.ToString();

        /// <summary>The account name of a SID, or the SID itself when it cannot be resolved.</summary>
        public static string GetUserNameFromSid(string sid)
        {
            try
            {
                return new SecurityIdentifier(sid).Translate(typeof(NTAccount)).Value;
            }
            catch (Exception)
            {
                return sid;
            }
        }
    }

    public static class BinaryFileManager
    {
        /// <summary>The file's icon as base64 PNG, or an empty string.</summary>
        public static string GetApplicationIconString(string path) => GetImageSourceFromPathAsBase64ByteArray(path) ?? string.Empty;

        /// <summary>
        /// Returns null on every failure; GetApplicationIconString above turns that null into an
        /// empty string.
        /// </summary>
        public static string GetImageSourceFromPathAsBase64ByteArray(string path)
        {
            try
            {
                // A missing file returns null at once instead of relying on ExtractAssociatedIcon
                // to throw.
                if (string.IsNullOrEmpty(path) || !File.Exists(path))
                {
                    return null;
                }

                // Gives the file's own icon for an executable, otherwise the icon of its file
                // type. Icon, bitmap and stream are all disposed.
                using (var icon = Icon.ExtractAssociatedIcon(path))
                using (var bitmap = icon.ToBitmap())
                using (var stream = new MemoryStream())
                {
                    // PNG keeps the icon's transparency.
                    bitmap.Save(stream, ImageFormat.Png);
                    // Plain base64 of the PNG bytes, with no data-URI prefix.
                    return Convert.ToBase64String(stream.ToArray());
                }
            }
            catch (Exception)
            {
                return null;
            }
        }
    }

    public static class RegistryRules
    {
        /// <summary>
        /// CharSet.Unicode passes UTF-16 strings, matching the wide entry point.
        /// </summary>
        [DllImport("shlwapi.dll", CharSet = CharSet.Unicode)]
        private static extern int SHLoadIndirectString(string source, StringBuilder output, int outputSize, IntPtr reserved);

        /// <summary>Resolves "@dll,-id" resource references as the firewall stores them; other text passes unchanged.</summary>
        public static string GetMicrosoftResourceString(string value)
        {
            // Only text starting with '@' is treated as an indirect reference; null, empty and
            // plain names come back untouched.
            if (string.IsNullOrEmpty(value) || !value.StartsWith("@"))
            {
                return value;
            }

            try
            {
                // The buffer holds 1024 characters, and its capacity is passed as the size. Any
                // non-zero HRESULT (S_OK is 0) leaves the original reference in place of the
                // resolved text.
                var output = new StringBuilder(1024);
                return SHLoadIndirectString(value, output, output.Capacity, IntPtr.Zero) == 0 ? output.ToString() : value;
            }
            catch (Exception)
            {
                // This also covers a missing DLL or entry point, which again returns the input
                // unchanged.
                return value;
            }
        }
    }

    /// <summary>Checks of what a user types for ports and addresses of a rule.</summary>
    public static class NetworkValidation
    {
        /// <summary>A port, a range "a-b" or a comma list of these, each 1..65535.</summary>
        public static bool ValidPort(string portString)
        {
            if (string.IsNullOrWhiteSpace(portString)) return false;
            // Example: "80, 1000-2000" splits into "80" and " 1000-2000". Each part is trimmed and
            // split on '-', and every end must parse to 1..65535. An empty part, as in "80,,90" or
            // a trailing comma, fails the parse, and so does "-5", whose first end is empty.
            foreach (var part in portString.Split(','))
            {
                var range = part.Trim().Split('-');
                if (range.Length > 2 || !range.All(p => int.TryParse(p.Trim(), out var n) && n >= 1 && n <= 65535)) return false;
                // int.Parse cannot throw here because the line above proved both ends parse, and
                // it tolerates surrounding spaces. "3000-2000" is rejected by this line.
                if (range.Length == 2 && int.Parse(range[0]) > int.Parse(range[1])) return false;
            }
            return true;
        }

        /// <summary>An address; with allowRange also "address/prefix" or "from-to".</summary>
        public static bool ValidIp(string ipString, bool allowRange = true)
        {
            if (string.IsNullOrWhiteSpace(ipString)) return false;
            var text = ipString.Trim();
            if (allowRange && text.Contains('-'))
            {
                var ends = text.Split('-');
                return ends.Length == 2 && ValidIpRange(ends[0], ends[1]);
            }
            if (allowRange && text.Contains('/'))
            {
                var parts = text.Split('/');
                return parts.Length == 2 && IPAddress.TryParse(parts[0], out var net) && int.TryParse(parts[1], out var prefix)
                       && prefix >= 0 && prefix <= net.GetAddressBytes().Length * 8;
            }
            // IPAddress.TryParse also accepts short forms such as "10.1" (one dot). Requiring
            // exactly three dots rejects them, while any text containing ':' passes as IPv6.
            return IPAddress.TryParse(text, out _) && text.Count(c => c == '.') is int dots && (dots == 3 || text.Contains(':'));
        }

        /// <summary>Two addresses of one family with from &lt;= to.</summary>
        public static bool ValidIpRange(string ipStringFrom, string ipStringTo)
        {
            // Both ends must be single addresses; ranges or prefixes inside a range are refused.
            if (!ValidIp(ipStringFrom, false) || !ValidIp(ipStringTo, false)) return false;
            // Trimmed again because ValidIp accepted the text with its surrounding spaces.
            var from = IPAddress.Parse(ipStringFrom.Trim()).GetAddressBytes();
            var to = IPAddress.Parse(ipStringTo.Trim()).GetAddressBytes();
            if (from.Length != to.Length) return false;
            for (var i = 0; i < from.Length; i++)
            {
                if (from[i] != to[i]) return from[i] < to[i];
            }
            return true;
        }
    }

    /// <summary>Programs found as shortcuts and executables in the common and the user's start menu.</summary>
    public static class StartmenuProgramCollector
    {
        public class StartmenuProgram
        {
            public string Name { get; set; }
            public string Path { get; set; }
        }

        public static List<StartmenuProgram> Collect()
        {
            // Both the all-users and the current user's start menu are read. A folder path that is
            // empty or missing is skipped.
            var folders = new[] { Environment.SpecialFolder.CommonStartMenu, Environment.SpecialFolder.StartMenu }
                .Select(Environment.GetFolderPath).Where(f => !string.IsNullOrEmpty(f) && Directory.Exists(f));
            // The search is recursive, and errors such as an unreadable subfolder are not caught
            // here, so they reach the caller. A program in both menus appears twice. Name is the
            // file name and Path is the shortcut itself, not its target.
            return folders.SelectMany(f => Directory.EnumerateFiles(f, "*.*", SearchOption.AllDirectories))
                .Where(f => f.EndsWith(".lnk", StringComparison.OrdinalIgnoreCase) || f.EndsWith(".exe", StringComparison.OrdinalIgnoreCase))
                .Select(f => new StartmenuProgram { Name = Path.GetFileNameWithoutExtension(f), Path = f })
                .OrderBy(p => p.Name).ToList();
        }
    }
}

namespace Dalrotia.Shared.Core.Signature
{
    /// <summary>Accepts a file whose Authenticode certificate names Dalrotia and whose chain is valid.</summary>
    public class AuthenticodeVerifier
    {
        public bool VerifyDalrotiaSignature(string filePath)
        {
            try
            {
                // Reads the signer certificate from the file's Authenticode signature. An unsigned
                // or unreadable file throws here and ends as false.
                var certificate = new X509Certificate2(X509Certificate.CreateFromSignedFile(filePath));
                // The name may appear anywhere in the subject, in any case. Build uses the default
                // chain policy, which checks revocation online, and returns false when the chain
                // cannot be validated.
                return certificate.Subject.IndexOf("Dalrotia", StringComparison.OrdinalIgnoreCase) >= 0
                       && new X509Chain().Build(certificate);
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}

namespace Dalrotia.Shared.Core.UpdateBridge
{
    /// <summary>
    /// Serialized as {"method": ..., "params": {"licenseNumber", "productId", "productLanguage",
    /// "productVersion"}}. The method defaults to "checkForUpdate" and params starts as an empty
    /// object, so callers can fill fields directly.
    /// </summary>
    [DataContract]
    public class UpdateBridgeCommand
    {
        [DataMember(Name = "method")] public string Method { get; set; } = "checkForUpdate";
        [DataMember(Name = "params")] public CommandParameters CommandParams { get; set; } = new CommandParameters();

        [DataContract]
        public class CommandParameters
        {
            [DataMember(Name = "licenseNumber")] public string LicenseNumber { get; set; }
            [DataMember(Name = "productId")] public int ProductId { get; set; }
            [DataMember(Name = "productLanguage")] public string ProductLanguage { get; set; }
            [DataMember(Name = "productVersion")] public string ProductVersion { get; set; }
        }
    }

    /// <summary>
    /// A member absent from the reply JSON stays null, so callers look at Result and Error to see
    /// which one the bridge sent.
    /// </summary>
    [DataContract]
    public class UpdateBridgeResponse
    {
        [DataMember(Name = "result")] public UpdateBridgeResult Result { get; set; }
        [DataMember(Name = "error")] public UpdateBridgeError Error { get; set; }

        [DataContract]
        public class UpdateBridgeResult
        {
            [DataMember(Name = "server")] public string Server { get; set; }
            [DataMember(Name = "filename")] public string Filename { get; set; }
        }

        [DataContract]
        public class UpdateBridgeError
        {
            [DataMember(Name = "code")] public int Code { get; set; }
            [DataMember(Name = "message")] public string Message { get; set; }
        }
    }

    /// <summary>Posts the command as JSON to the update bridge; without a URL (argument or setting) there is no answer.</summary>
    public class UpdateBridge
    {
        private readonly string _url;

        public UpdateBridge(string url)
        {
            // Only null falls back to the setting; an empty string is kept and makes
            // CheckForUpdate return null.
            _url = url ?? ProductSettings.Instance.Entity.UpdateBridgeUrl;
        }

        public UpdateBridgeResponse CheckForUpdate(UpdateBridgeCommand command)
        {
            if (string.IsNullOrEmpty(_url))
            {
                return null;
            }

            try
            {
                // The command is serialized into memory first, because UploadData takes the whole
                // body as a byte array.
                var body = new MemoryStream();
                new DataContractJsonSerializer(typeof(UpdateBridgeCommand)).WriteObject(body, command);
                using (var client = new WebClient())
                {
                    client.Headers[HttpRequestHeader.ContentType] = "application/json";
                    // An HTTP error status or a network failure throws a WebException here. That
                    // exception, like bad reply JSON, ends as null. An error reported by the
                    // bridge itself comes back in Error instead.
                    var reply = client.UploadData(_url, "POST", body.ToArray());
                    return (UpdateBridgeResponse)new DataContractJsonSerializer(typeof(UpdateBridgeResponse)).ReadObject(new MemoryStream(reply));
                }
            }
            catch (Exception)
            {
                return null;
            }
        }
    }
}

namespace Dalrotia.Shared.Core.TaskScheduler
{
    using Microsoft.Win32.TaskScheduler;

    /// <summary>Scheduled tasks in the root folder of the Windows Task Scheduler.</summary>
    public class TaskSchedulerHelper
    {
        public bool InstallTask(string name, string xml)
        {
            using (var service = new TaskService())
            {
                // CreateOrUpdate replaces a task of the same name. The task runs as SYSTEM under
                // the service-account logon, so no password is passed. Failures, such as missing
                // rights or bad XML, are not caught and reach the caller.
                return service.RootFolder.RegisterTask(name, xml, TaskCreation.CreateOrUpdate, "SYSTEM", null, TaskLogonType.ServiceAccount) != null;
            }
        }

        public bool RemoveTask(string name)
        {
            using (var service = new TaskService())
            {
                // With false, deleting a task that does not exist raises no error, so this method
                // only returns true.
                service.RootFolder.DeleteTask(name, false);
                return true;
            }
        }

        public bool IsTaskInstalled(string name)
        {
            using (var service = new TaskService())
            {
                // The name is resolved from the root folder; null means no such task.
                return service.GetTask(name) != null;
            }
        }
    }
}
