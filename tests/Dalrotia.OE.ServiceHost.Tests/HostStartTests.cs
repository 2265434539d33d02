using System;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.Diagnostics;
using System.Reflection;
using System.Threading;
using Dalrotia.OE.WinCore;
using Dalrotia.OE.WinCore.Interface;
using Xunit;

namespace Dalrotia.OE.ServiceHost.Tests
{
    [Collection("Host statics")]
    public class HostStartTests
    {
        /// <summary>The pipe's peer check (Authenticode, through kernel32) stays and can't run here: the test begins behind it
        /// with its own answer (only this process is trusted), composed into the container the host has just made.</summary>
        private sealed class OwnProcessOnly : IAuthenticodeProcessAuthorizationService, IAuthenticodeAdminProcessAuthorizationService, IControlledProcessAuthorizationService
        {
            public bool IsProcessAuthorized(Process process) => process.Id == Process.GetCurrentProcess().Id;
        }

        /// <summary>The host's settings; its first read after CreateCompositionContainer (ACP caching) is where the test steps in.</summary>
        private sealed class Settings : IOeSharedSettingsAccessor
        {
            private readonly OeSharedSettingsAccessor settings = new OeSharedSettingsAccessor { Path = ServiceHostJobTests.TempDir() };
            private CompositionContainer seen;
            public event EventHandler<OeSharedSettingsChangedEventArgs> OeSharedSettingsChanged { add { settings.OeSharedSettingsChanged += value; } remove { } }
            public event EventHandler<EventArgs<string>> OeSharedSettingsRemoved { add { } remove { } }
            public string FileName => settings.FileName;
            public string Path { get => settings.Path; set => settings.Path = value; }
            public string BackupFilePath { get => settings.BackupFilePath; set => settings.BackupFilePath = value; }
            public void ClearCache() => settings.ClearCache();
            public void ClearCache(string key) => settings.ClearCache(key);
            public void Set(string key, string value) => settings.Set(key, value);
            public bool DoesExist(string key) => settings.DoesExist(key);
            public void Remove(string key) => settings.Remove(key);
            public string Get(string key)
            {
                if (key == "Acp.Launcher.Caching.Disabled" && seen != DiContainer.CompositionContainer)
                {
                    seen = DiContainer.CompositionContainer;
                    var check = new OwnProcessOnly();
                    seen.ComposeExportedValue<IAuthenticodeProcessAuthorizationService>(check);
                    seen.ComposeExportedValue<IAuthenticodeAdminProcessAuthorizationService>(check);
                    seen.ComposeExportedValue<IControlledProcessAuthorizationService>(check);
                }
                return settings.Get(key);
            }
        }

        [Fact]
        public void OnStart_BehindThePeerChecks_StartsTheConnectionManagerAndItsModules()
        {
            var settings = new Settings();
            OeSharedSettingsAccessor.Instance = settings;
            settings.Set("Acp.Launcher.Caching.Disabled", "true");
            var host = new ServiceHost(null);
            Func<string, object> field = name => typeof(ServiceHost).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(host);

            // The host's own catalog and ServiceHost.Initialize: the services list manager and the connection manager
            // (WCF host and pipe servers) start; the first Windows-only call after them is the registry watch (advapi32)
            // of WinCore's SecureBackupConnector module, which Mono lacks.
            var error = Record.Exception(() => host.OnStart(null, null));
            Assert.IsType<DllNotFoundException>(error);
            Assert.Contains("advapi32", error.Message);
            Assert.IsType<ServicesListManager>(field("servicesListManager"));
            Assert.IsType<Communicator.ConnectionManager>(field("connectionManager"));
            Assert.Contains("SecureBackupConnector.Start", error.StackTrace);
            host.OnStop(null, EventArgs.Empty);
        }
    }
}
