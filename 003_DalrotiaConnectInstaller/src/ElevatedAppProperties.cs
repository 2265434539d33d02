using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using Dalrotia.Connect.Installer.Deployment.App;
using Dalrotia.Connect.Installer.Security;

namespace Dalrotia.Connect.Installer
{
    /// <summary>
    /// Reads and writes AppProperties through an elevated run of this program (readProperty /
    /// writeProperty), since the property folder is writable by administrators only.
    /// </summary>
    public class ElevatedAppProperties
    {
        private readonly IAuthorizationContext authorizationContext;

        public ElevatedAppProperties(IAuthorizationContext authorizationContext)
        {
            this.authorizationContext = authorizationContext;
        }

        /// <summary>The value comes back over a message channel; null when empty or not answered within 30 seconds.</summary>
        public string Read(string property)
        {
            var channel = Guid.NewGuid().ToString();
            string value = null;
            using (var received = new ManualResetEvent(false))
            using (var receiver = new AppInstallerMessageReceiver())
            {
                receiver.MessageReceived += (sender, e) =>
                {
                    if (e.MessageType != AppInstallerMessageType.PropertyRead) return;
                    value = e.MessageData;
                    received.Set();
                };
                receiver.Open(channel);
                authorizationContext.StartElevatedProcess(Process.GetCurrentProcess().MainModule.FileName,
                    new[] { "-command=\"readProperty\"", $"-property={property}", $"-channel={channel}" });
                if (!received.WaitOne(TimeSpan.FromSeconds(30)))
                    throw new TimeoutException("Elevated property read timed out.");
            }
            return string.IsNullOrEmpty(value) ? null : value;
        }

        /// <summary>Hands the value to the elevated run in a temp file; the run is not waited for.</summary>
        public void Write(string property, string value)
        {
            var folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            Directory.CreateDirectory(folder);
            var source = Path.Combine(folder, property);
            File.WriteAllText(source, value);
            try
            {
                authorizationContext.StartElevatedProcess(Process.GetCurrentProcess().MainModule.FileName,
                    new[] { "-command=\"writeProperty\"", $"-source=\"{source}\"", $"-property={property}" });
            }
            catch
            {
                Directory.Delete(folder, true);
                throw;
            }
        }
    }
}
