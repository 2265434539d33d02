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
    // The host's container as 055's InitContainer builds it (host module, database module), with the database in a
    // temp folder and the rule lines of the privacy profile given by the test.
    public class HostTests : IDisposable
    {
        private sealed class Rules : IPrivacyProfileBackend
        {
            public List<string> Lines = new List<string>();
            public List<string> LoadRules() => Lines;
        }

        private readonly string _dir = Path.Combine(Path.GetTempPath(), "pp-host-" + Guid.NewGuid().ToString("N"));
        private readonly string _key = @"Software\PrivacyPalTest" + Guid.NewGuid().ToString("N");
        private readonly UnityContainer _container;
        private readonly Rules _rules = new Rules();

        public HostTests()
        {
            Directory.CreateDirectory(_dir);
            _container = Host();
        }

        // One run of the host over the test's database.
        private UnityContainer Host()
        {
            var container = new UnityContainer();
            var db = container.Resolve<Core.Database.Module>();
            db.DatabaseName = Path.Combine(_dir, "ghost.sqlite");
            db.Initialize();
            container.RegisterInstance<IModule>(typeof(Core.Database.Module).FullName, db);
            container.Resolve<Core.Host.Module>().Initialize();
            container.RegisterInstance<IPrivacyProfileBackend>(_rules);
            return container;
        }

        public void Dispose()
        {
            Registry.LocalMachine.DeleteSubKeyTree(_key, false);
            _container.Dispose();
            try { Directory.Delete(_dir, true); } catch (IOException) { }
        }

        private string Line(int id, string name, string standard, string os, string light = "N", string option = "") =>
            string.Join(";", "PAC_OS_PRIVACY", "Telemetry", id, "HKLM", _key, name, 0, 1, "REG_DWORD", light, standard, os, option);

        private static void Wait(IPrivacyProfileServiceHost service)
        {
            while (service.GetStatus().Response == EResponse.BUSY_TRY_LATER)
                Thread.Sleep(50);
        }

        // The user turns a rule on in the fine-tunings page, which applies Current; the next run of the host reads the choice
        // back as the Custom profile (PrivacyProfiles table) and level, though the machine's value has since gone back to off.
        [Fact]
        public void CustomChoiceIsReadBackByTheNextHost()
        {
            _rules.Lines.Add(Line(1, "A", "N", ""));
            var service = _container.Resolve<IPrivacyProfileServiceHost>();
            service.Check(new PrivacyProfileCheckArgs { UserName = Environment.UserName });
            Wait(service);
            service.Synchronize(new PrivacyProfileSynchArgs { Level = PrivacyLevel.CurrentChanged, Id = 1, IsEnabled = true });
            service.Apply(new PrivacyProfileApplyArgs { Level = PrivacyLevel.Current });
            Wait(service);
            using (var key = Registry.LocalMachine.CreateSubKey(_key)) key.SetValue("A", 0);

            using (var next = Host())
            {
                service = next.Resolve<IPrivacyProfileServiceHost>();
                service.Check(new PrivacyProfileCheckArgs { UserName = Environment.UserName });
                Wait(service);
                var rules = service.GetRules(new PrivacyProfileGetArgs { Category = PrivacyProfileCategory.Statistics, Level = PrivacyLevel.Custom }).Rules;
                Assert.True(rules.Single().IsEnabled);
                Assert.Equal(PrivacyLevel.Custom, service.GetCurrentLevel().Profile);
            }
        }

        // A rule part runs only on the Windows versions of its OS field: "6.2+" is 6.2 or later; a rule left without parts is dropped.
        [Fact]
        public void RulesKeepOnlyPartsForThisOs()
        {
            _rules.Lines.AddRange(new[] { Line(1, "A", "Y", "6.2+"), Line(2, "B", "N", "999.0+"), Line(3, "C", "N", "") });
            var service = _container.Resolve<IPrivacyProfileServiceHost>();

            Assert.Equal(EResponse.Pending, service.Check(new PrivacyProfileCheckArgs { UserName = Environment.UserName }).Response);
            Wait(service);
            var ids = service.GetRules(new PrivacyProfileGetArgs { Category = PrivacyProfileCategory.Statistics, Level = PrivacyLevel.Standard }).Rules.Select(r => r.Id).ToList();

            var fits = Environment.OSVersion.Version >= new Version(6, 2);
            Assert.Equal(fits ? new[] { 1, 3 } : new[] { 3 }, ids);
        }

        // -setprivacylevel L: Check, wait, Synchronize(L), Apply(Custom), wait; the level's rules are then on in the registry.
        [Fact]
        public void SetPrivacyLevelAppliesTheLevelsRules()
        {
            _rules.Lines.AddRange(new[] { Line(1, "A", "Y", ""), Line(2, "B", "N", "") });
            var service = _container.Resolve<IPrivacyProfileServiceHost>();

            service.Check(new PrivacyProfileCheckArgs { UserName = Environment.UserName });
            Wait(service);
            service.Synchronize(new PrivacyProfileSynchArgs { Level = (PrivacyLevel)Enum.Parse(typeof(PrivacyLevel), "standard", true) });
            service.Apply(new PrivacyProfileApplyArgs { Level = PrivacyLevel.Custom });
            Wait(service);

            using (var key = Registry.LocalMachine.OpenSubKey(_key))
            {
                Assert.Equal(1, key.GetValue("A"));
                Assert.Null(key.GetValue("B"));
            }
            Assert.Equal(1, service.GetStatus().RulesApplied);
        }

        // The chooser's Light or Standard goes to the applying page, which sends Apply(level) alone: the level's rules
        // (Light the rule file's first level column, Standard its second) are then set on the machine.
        [Fact]
        public void ChoosersLevelApplyTurnsTheLevelsRulesOn()
        {
            _rules.Lines.AddRange(new[] { Line(1, "A", "Y", "", "Y"), Line(2, "B", "Y", ""), Line(3, "C", "N", "") });
            var service = _container.Resolve<IPrivacyProfileServiceHost>();
            service.Check(new PrivacyProfileCheckArgs { UserName = Environment.UserName });
            Wait(service);

            foreach (var level in new[] { PrivacyLevel.Standard, PrivacyLevel.Light })
            {
                service.Apply(new PrivacyProfileApplyArgs { Level = level });
                Wait(service);
                using (var key = Registry.LocalMachine.OpenSubKey(_key))
                    Assert.Equal(new object[] { 1, level == PrivacyLevel.Standard ? 1 : 0, null }, new[] { "A", "B", "C" }.Select(n => key.GetValue(n)));
            }
            Assert.Equal(PrivacyLevel.Light, service.GetCurrentLevel().Profile);
        }

        // The chooser's edit opens the questionnaire (Synchronize(Custom)): one item per common option; ticking one and
        // Apply(Questionaire) sets that option's rules and keeps them as the Custom profile, which the next host reads back.
        [Fact]
        public void QuestionnaireTickIsKeptAsTheCustomProfile()
        {
            _rules.Lines.AddRange(new[] { Line(1, "A", "N", "", option: "o1"), Line(2, "B", "N", "", option: "o1"), Line(3, "C", "N", "", option: "o2"), Line(4, "D", "N", "") });
            var service = _container.Resolve<IPrivacyProfileServiceHost>();
            service.Check(new PrivacyProfileCheckArgs { UserName = Environment.UserName });
            Wait(service);
            service.Synchronize(new PrivacyProfileSynchArgs { Level = PrivacyLevel.Custom });
            var items = new PrivacyProfileGetArgs { Level = PrivacyLevel.Questionaire, Category = PrivacyProfileCategory.EverySession };
            Assert.Equal(new[] { "o1", "o2" }, service.GetRules(items).Rules.Select(r => r.CommonOptionId).OrderBy(o => o));

            service.Synchronize(new PrivacyProfileSynchArgs { CommonOptionId = "o1", Category = PrivacyProfileCategory.EverySession, IsEnabled = true });
            service.Apply(new PrivacyProfileApplyArgs { Level = PrivacyLevel.Questionaire });
            Wait(service);

            using (var next = Host())
            {
                service = next.Resolve<IPrivacyProfileServiceHost>();
                service.Check(new PrivacyProfileCheckArgs { UserName = Environment.UserName });
                Wait(service);
                var custom = service.GetRules(new PrivacyProfileGetArgs { Category = PrivacyProfileCategory.Statistics, Level = PrivacyLevel.Custom }).Rules;
                Assert.Equal(new[] { 1, 2 }, custom.Where(r => r.IsEnabled).Select(r => r.Id));
                Assert.Equal(PrivacyLevel.Custom, service.GetCurrentLevel().Profile);
                service.Synchronize(new PrivacyProfileSynchArgs { Level = PrivacyLevel.Custom });
                Assert.Equal(new[] { "o1" }, service.GetRules(items).Rules.Where(r => r.IsEnabled).Select(r => r.CommonOptionId));
            }
        }

        // The fine-tunings page asks every category but Other and Statistics and makes a tab of each one answered: the
        // rules' categories; reopened, it reads every rule through Statistics.
        [Fact]
        public void FineTuningsTabsAreTheRuleCategories()
        {
            _rules.Lines.AddRange(new[] { Line(1, "A", "Y", ""), Line(2, "B", "N", "").Replace("PAC_OS_PRIVACY", "PAC_NET_PRIVACY") });
            var service = _container.Resolve<IPrivacyProfileServiceHost>();
            service.Check(new PrivacyProfileCheckArgs { UserName = Environment.UserName });
            Wait(service);

            var tabs = Enum.GetValues(typeof(PrivacyProfileCategory)).Cast<PrivacyProfileCategory>()
                .Where(c => c != PrivacyProfileCategory.Other && c != PrivacyProfileCategory.Statistics)
                .Where(c => service.GetRules(new PrivacyProfileGetArgs { Level = PrivacyLevel.Current, Category = c }).Response == EResponse.Success).ToList();
            Assert.Equal(new List<PrivacyProfileCategory> { PrivacyProfileCategory.PAC_OS_PRIVACY, PrivacyProfileCategory.PAC_NET_PRIVACY }, tabs);
            Assert.Equal(new[] { 1, 2 }, service.GetRules(new PrivacyProfileGetArgs { Level = PrivacyLevel.Current, Category = PrivacyProfileCategory.Statistics }).Rules.Select(r => r.Id));
        }

        // The Basic choice (one random pass, the Optimizer's method in 026) overwrites and deletes the file through the host's shredder.
        [Fact]
        public void ShredderServiceDeletesAFileWithTheRandomPass()
        {
            var file = Path.Combine(_dir, "secret.txt");
            File.WriteAllText(file, new string('A', 5000));
            var service = _container.Resolve<IFileShredderServiceHost>();

            Assert.Equal(EResponse.InProgress, service.Shred(new FileShredderArgs { DeletionMethod = ShredderMethods.Basic_Random_1_Pass, FileNames = new List<string> { file } }).Response);
            ShredderResponse status;
            while ((status = service.GetStatus()).Response == EResponse.InProgress)
                Thread.Sleep(50);

            Assert.Equal(EResponse.Finished, status.Response);
            Assert.Equal(new[] { file }, status.FinishedArgs.DeletedFilesAndFolders);
            Assert.Equal(1, status.ProgressArgs.TotalPasses);
            Assert.False(File.Exists(file));
        }

        private static EResponse WaitFor(IEncryptionToolServiceHost service)
        {
            EResponse status;
            while ((status = service.GetStatus().Response) == EResponse.InProgress)
                Thread.Sleep(50);
            return status;
        }

        // A password zip (ZipCrypto) with its hint and salt behind it: it decrypts back with the password, not without it;
        // the AES-256 choice (a 7z archive, no engine here) ends Failed through ZipEncryption's own error path.
        [Fact]
        public void EncryptionServiceEncryptsAndDecryptsWithPasswordAndHint()
        {
            var input = Path.Combine(_dir, "letter.txt");
            File.WriteAllText(input, "dear diary");
            var output = Directory.CreateDirectory(Path.Combine(_dir, "out")).FullName;
            var service = _container.Resolve<IEncryptionToolServiceHost>();
            var archive = Path.Combine(_dir, "letter.aef3");

            service.EncryptItems(new EncryptionToolEncryptionArgs { InputItems = new List<string> { input }, OutputFileName = "letter", OutputDestination = _dir, Password = "s3cret", Hint = "pet name", EncryptionType = EncryptionMethod.ZipCrypto, CheckIntegrity = true });
            Assert.Equal(EResponse.Finished, WaitFor(service));
            Assert.DoesNotContain("dear diary", File.ReadAllText(archive));
            Assert.Equal("pet name", service.GetPasswordHint(new EncryptionToolHintArgs { InputItem = archive }).Hint);

            service.DecryptItems(new EncryptionToolDecryptionArgs { InputItems = new List<string> { archive }, OutputDestination = output, Password = "wrong" });
            Assert.Equal(EResponse.Failed, WaitFor(service));
            service.DecryptItems(new EncryptionToolDecryptionArgs { InputItems = new List<string> { archive }, OutputDestination = output, Password = "s3cret" });
            Assert.Equal(EResponse.Finished, WaitFor(service));
            Assert.Equal("dear diary", File.ReadAllText(Path.Combine(output, "letter.txt")));
            Assert.Equal("pet name", service.GetPasswordHint(new EncryptionToolHintArgs { InputItem = archive }).Hint);

            service.EncryptItems(new EncryptionToolEncryptionArgs { InputItems = new List<string> { input }, OutputFileName = "aes", OutputDestination = _dir, Password = "s3cret", EncryptionType = EncryptionMethod.Aes256 });
            Assert.Equal(EResponse.Failed, WaitFor(service));
        }

        // Archives encrypted one at a time (each with its own salt, one with a hint) decrypt together, and each keeps its own hint.
        [Fact]
        public void EncryptionServiceDecryptsSeveralArchivesTogether()
        {
            var output = Directory.CreateDirectory(Path.Combine(_dir, "out")).FullName;
            var service = _container.Resolve<IEncryptionToolServiceHost>();
            var archives = new List<string>();
            foreach (var name in new[] { "a", "b" })
            {
                File.WriteAllText(Path.Combine(_dir, name + ".txt"), name);
                service.EncryptItems(new EncryptionToolEncryptionArgs { InputItems = new List<string> { Path.Combine(_dir, name + ".txt") }, OutputFileName = name, OutputDestination = _dir, Password = "s3cret", Hint = name == "a" ? "pet name" : null, EncryptionType = EncryptionMethod.ZipCrypto });
                Assert.Equal(EResponse.Finished, WaitFor(service));
                archives.Add(Path.Combine(_dir, name + ".aef3"));
            }

            service.DecryptItems(new EncryptionToolDecryptionArgs { InputItems = archives, OutputDestination = output, Password = "s3cret" });
            Assert.Equal(EResponse.Finished, WaitFor(service));

            Assert.Equal("b", File.ReadAllText(Path.Combine(output, "b.txt")));
            Assert.Equal("pet name", service.GetPasswordHint(new EncryptionToolHintArgs { InputItem = archives[0] }).Hint);
            Assert.Equal("", service.GetPasswordHint(new EncryptionToolHintArgs { InputItem = archives[1] }).Hint);
        }

        // Encrypting again under a name already taken (overwrite off, the default) keeps the earlier archive.
        [Fact]
        public void EncryptingUnderATakenNameKeepsTheEarlierArchive()
        {
            var input = Path.Combine(_dir, "letter.txt");
            File.WriteAllText(input, "dear diary");
            var service = _container.Resolve<IEncryptionToolServiceHost>();
            var archive = Path.Combine(_dir, "letter.aef3");
            var args = new EncryptionToolEncryptionArgs { InputItems = new List<string> { input }, OutputFileName = "letter", OutputDestination = _dir, Password = "s3cret", EncryptionType = EncryptionMethod.ZipCrypto };

            service.EncryptItems(args);
            Assert.Equal(EResponse.Finished, WaitFor(service));
            var first = File.ReadAllBytes(archive);
            service.EncryptItems(args);
            Assert.Equal(EResponse.Finished, WaitFor(service));

            Assert.Equal(first, File.ReadAllBytes(archive));
            Assert.Equal(2, Directory.GetFiles(_dir, "letter*.aef3").Length);
        }

        // An encryption that is to delete its sources and is cancelled after the first file keeps the sources.
        [Fact]
        public void CancelledEncryptionKeepsItsSources()
        {
            var inputs = new[] { "a.txt", "b.txt" }.Select(name => Path.Combine(_dir, name)).ToList();
            inputs.ForEach(file => File.WriteAllText(file, file));
            var job = new Core.Host.Services.ZipEncryption.Encryption { EncryptionMethod = SevenZip.ZipEncryptionMethod.ZipCrypto, DeleteSource = true };
            job.Progress += (sender, e) => job.Cancel();

            job.CompressFiles(inputs.ToList(), "ab", _dir, "s3cret");

            Assert.All(inputs, file => Assert.True(File.Exists(file)));
        }

        // Dashboard: never cleaned is the worst traces score (0.5); a clean recorded in the Statistics table brings it to about 0.
        [Fact]
        public void TracesScoreFollowsTheLastClean()
        {
            var statistics = _container.Resolve<IStatisticsServiceHost>();
            Assert.Equal(0.5, statistics.GetWaveScores(new WaveScoresArgs { UserName = Environment.UserName }).DigitalTracesScore);

            Assert.Equal(EResponse.Accepted, statistics.SetLastDigitalTracesClean().Response);

            Assert.InRange(statistics.GetWaveScores(new WaveScoresArgs { UserName = Environment.UserName }).DigitalTracesScore, 0, 0.001);
        }

        // -validatelicense: with no licence server (the ACP stand-in refuses) the product stays Free and paid features stay off.
        [Fact]
        public void LicenceValidationWithoutServerLeavesTheProductFree()
        {
            _container.Resolve<Core.Host.Acp.IAcpService>().Init("privacypalvalidatelicense", 0, false);
            var licence = _container.Resolve<ILicenseServiceHost>();
            licence.ValidateLicense(new ValidateLicenseArgs { OnlyUserData = false });

            Assert.NotEqual(LicenseProduct.Advanced, licence.GetLicense().Product);
            Assert.NotEqual(LicenseFeatureAvailable.Enabled, licence.GetFeature(new LicenseFeatureArgs { Feature = LicenseFeature.FileShredder }).Available);
        }
    }
}
