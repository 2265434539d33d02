using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Dalrotia.PrivacyPal.Core.BackendInterfaces;
using Dalrotia.PrivacyPal.Core.Contracts;
using Microsoft.Practices.Prism.Modularity;
using Microsoft.Practices.Unity;
using Microsoft.Win32;
using Xunit;

namespace Dalrotia.PrivacyPal.Tests
{
    // Issue 47 job 1: the host's container as in HostTests (055's InitContainer), twice over one database, as two runs of the host.
    public class CustomProfileTests : IDisposable
    {
        private sealed class Rules : IPrivacyProfileBackend
        {
            public List<string> Lines = new List<string>();
            public List<string> LoadRules() => Lines;
        }

        private readonly string _dir = Path.Combine(Path.GetTempPath(), "pp-custom-" + Guid.NewGuid().ToString("N"));
        private readonly string _key = @"Software\PrivacyPalTest" + Guid.NewGuid().ToString("N");

        public void Dispose()
        {
            Registry.LocalMachine.DeleteSubKeyTree(_key, false);
            try { Directory.Delete(_dir, true); } catch (IOException) { }
        }

        private IPrivacyProfileServiceHost CheckedHost(UnityContainer container)
        {
            var db = container.Resolve<Core.Database.Module>();
            db.DatabaseName = Path.Combine(Directory.CreateDirectory(_dir).FullName, "ghost.sqlite");
            db.Initialize();
            container.RegisterInstance<IModule>(typeof(Core.Database.Module).FullName, db);
            container.Resolve<Core.Host.Module>().Initialize();
            var rules = new Rules();
            rules.Lines.Add(string.Join(";", "PAC_OS_PRIVACY", "Telemetry", 1, "HKLM", _key, "A", 0, 1, "REG_DWORD", "N", "Y", "", ""));
            container.RegisterInstance<IPrivacyProfileBackend>(rules);
            var service = container.Resolve<IPrivacyProfileServiceHost>();
            service.Check(new PrivacyProfileCheckArgs { UserName = Environment.UserName });
            Wait(service);
            return service;
        }

        private static void Wait(IPrivacyProfileServiceHost service)
        {
            while (service.GetStatus().Response == EResponse.BUSY_TRY_LATER)
                Thread.Sleep(50);
        }

        // The user turns a rule on and applies Custom; the next run of the host reads the Custom choice back from the
        // PrivacyProfiles table, though the machine's value has since gone back to off.
        [Fact]
        public void CustomChoiceIsReadBackByTheNextHost()
        {
            using (var container = new UnityContainer())
            {
                var service = CheckedHost(container);
                service.Synchronize(new PrivacyProfileSynchArgs { Level = PrivacyLevel.CurrentChanged, Id = 1, IsEnabled = true });
                service.Apply(new PrivacyProfileApplyArgs { Level = PrivacyLevel.Custom });
                Wait(service);
            }
            Registry.LocalMachine.CreateSubKey(_key).SetValue("A", 0);

            using (var container = new UnityContainer())
            {
                var rules = CheckedHost(container).GetRules(new PrivacyProfileGetArgs { Category = PrivacyProfileCategory.All, Level = PrivacyLevel.Custom }).Rules;
                Assert.True(rules.Single().IsEnabled);
            }
        }
    }
}
