using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using Dalrotia.Optimizer.Core.Services.Interface;
using Dalrotia.Optimizer.UI.Common;
using Dalrotia.Optimizer.UI.ViewModels;
using Microsoft.Practices.Unity;
using Xunit;

namespace Dalrotia.Optimizer.UI.Tests
{
    /// <summary>
    /// Jobs where the host answers under one name and the UI (or another host service) tests another name of the
    /// same state: 038's container over the host's services, on the paid licence answer of HostAnswersTests. Mono's
    /// Dispatcher has no Invoke(Action): view model methods calling it (the progress and overview pages, the power
    /// page's scheme handler) cannot run here, so those tests take the page's next step through its client service.
    /// </summary>
    public class AliasedAnswersTests
    {
        private static IUnityContainer PaidUi(out HostLoopback host)
        {
            var container = (IUnityContainer)typeof(HostAnswersTests).GetMethod("UiOverPaidHost", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, new object[1]);
            host = (HostLoopback)container.Resolve<IClientCommunicationService>();
            return container;
        }

        /// <summary>The native restore-point API (not here): StartCreate waits until the test lets it end.</summary>
        private class HeldRestorePoints : ISystemRestoreBackend
        {
            public readonly ManualResetEventSlim Release = new ManualResetEventSlim();
            public int StartCreate(string name) { Release.Wait(20000); return 0; }
            public int FinishCreate() => 0;
        }

        /// <summary>The native defrag engine (not here): a run goes on until the test lets it end.</summary>
        private class HeldDefragEngine : Core.Host.Services.Utilities.IDefragDll
        {
            public readonly ManualResetEventSlim Release = new ManualResetEventSlim();
            public event Core.Host.Services.Utilities.OnProgressHandler OnProgress;
            public event Core.Host.Services.Utilities.OnNextStageHandler OnNextStage;
            public event Action OnFinished;
            public event Action OnReleased;
            public bool IsBusy() => !Release.IsSet;
            public string GetStatistics(Core.Host.Services.Utilities.DefragStatistics stat) => "";
            public bool Start(string volume = "C:", Core.Host.Services.Utilities.DefragScripts.ScriptNames script = default, int dbgLevel = 0)
            {
                new Thread(() => { Release.Wait(20000); OnFinished?.Invoke(); }).Start();
                return true;
            }
            public void Stop() => Release.Set();
        }

        /// <summary>The views module's dialog service (WPF windows, not under Mono): no dialog is shown.</summary>
        private class NoDialogs : IDialogService
        {
            public bool? ShowDialog(object ownerViewModel, object viewModel, string popupKey) => false;
        }

        /// <summary>The native update API (not here): the check takes a second and finds no update.</summary>
        private class SlowUpdateCheck : Core.Host.Interfaces.BackendInterfaces.IProductUpdateBackend
        {
            public bool AtOnce;
            public int Check() { if (!AtOnce) Thread.Sleep(1000); return 0; }
            public int Download(string tempdir) => 1;
            public int DownloadAndInstall(int verysilent) => 1;
        }

        // Power page on a paid licence: the host's current mode builds the mode tiles, and Eco/Performance are unlocked.
        [Fact]
        public void PowerPageListsItsModesUnlocked()
        {
            var container = PaidUi(out var host);
            container.RegisterInstance<IDialogService>(new NoDialogs());
            host.Host.RegisterInstance<IPowerSchemeManagerBackend>(new FakePowerSchemes());
            var page = (SystemToolsBoardViewModel)container.Resolve<object>("SystemToolsBoardViewModel");
            // What the page's power-scheme handler does after its dispatcher call: ask the current mode.
            container.Resolve<IPowerModeServiceClient>().QueryCurrentMode();
            Assert.NotNull(page.PowerModes);
            Assert.Equal(new[] { PowerMode.Eco, PowerMode.Windows, PowerMode.Performance }, page.PowerModes.Select(m => m.PowerMode).ToArray());
            Messenger.Default.Send(new RefreshSettingsMessage { Name = RefreshSettingsMessageName.License });
            Assert.All(page.PowerModes, m => Assert.False(m.ShowProBadge));
        }

        // Cleaning: the master cleaner's repair waits for the end of the item selection, ends, and a second one starts.
        [Fact]
        public void RepairEndsAndASecondStarts()
        {
            PaidUi(out var host);
            var db = host.Host.Resolve<Infrastructure.Database.IDatabaseService>();
            var row = new Dictionary<string, string>
            {
                { "RuleCategory", "Junk" }, { "RuleSubcategory", "Test" + Guid.NewGuid().ToString("N") }, { "Checked", "1" },
                { "TotalItems", "1" }, { "TotalSize", "10" }, { "CheckedItems", "1" }, { "CheckedSize", "10" },
            };
            db.Insert("CleanerItemsCache", row);
            try
            {
                var cleaner = host.Host.Resolve<IMasterCleanerServiceHost>();
                for (var run = 0; run < 2; run++)
                {
                    Assert.Equal(EResponse.Success, cleaner.Start(new MasterServiceStartCleanArgs { Mode = MasterScannerMode.OneClickFix }).Response);
                    Assert.True(SpinWait.SpinUntil(() => cleaner.GetStatus().Response == EResponse.Finished, 20000));
                }
            }
            finally
            {
                db.Delete("CleanerItemsCache", new Dictionary<string, string> { { "RuleSubcategory", row["RuleSubcategory"] } });
            }
        }

        // Hyper Boost (paid): the page's start asks the progress page to execute an automatic optimization. Run as
        // that page runs it, with a restore point (the default) and while a defrag runs, its stages reach the UI under
        // the UI's names: the restore point, then (automatic mode) the boot defrag, which waits for the running defrag.
        [Fact]
        public void HyperBoostRunsPastItsRestorePointToTheBootDefrag()
        {
            var container = PaidUi(out var host);
            var restorePoints = new HeldRestorePoints();
            var engine = new HeldDefragEngine();
            host.Host.RegisterInstance<ISystemRestoreBackend>(restorePoints);
            host.Host.RegisterInstance<Core.Host.Services.Utilities.IDefragDll>(engine);
            BootOptimizerProgressShowMessage shown = null;
            Messenger.Default.Register<BootOptimizerProgressShowMessage>(this, m => shown = m);
            var hyperBoost = (BootOptimizerHyperBoostViewModel)container.Resolve<object>("BootOptimizerHyperBoostViewModel");
            hyperBoost.OnShowView();
            hyperBoost.OptimizeCommand.Execute(null);
            Assert.True(SpinWait.SpinUntil(() => shown != null, 5000));
            Assert.Equal(BootOptimizerProgressShowMessageMode.Execute, shown.Mode);

            var drive = new DefragmenterDrive { Drive = 'C', Mode = Core.Common.Library.Defragmenter.DefragmenterMode.Defrag };
            host.Host.Resolve<IDefragmenterServiceHost>().Start(new StartDefragmenterArgs { Requester = DefragRequester.User, Drives = new List<DefragmenterDrive> { drive } });
            var bootApply = container.Resolve<IBootApplyServiceClient>();
            var stages = new List<BootOptimizationStage>();
            var finished = new ManualResetEventSlim();
            bootApply.OnProgress += status => { lock (stages) stages.Add(status.Stage); };
            bootApply.OnFinished += (optimized, cancelled) => finished.Set();
            try
            {
                bootApply.Optimize(new BootApplyOptimizeArgs { CreateRestorePoint = true, RestorePointName = "Test", Mode = shown.OptimizeMode, Items = new List<BootApplyOptimizeItem>() });
                Assert.True(SpinWait.SpinUntil(() => { lock (stages) return stages.Contains(BootOptimizationStage.CreateRestorePoint); }, 10000));
                restorePoints.Release.Set();
                Assert.True(SpinWait.SpinUntil(() => { lock (stages) return stages.Contains(BootOptimizationStage.Defragment); }, 10000));
                engine.Release.Set();
                Assert.True(finished.Wait(20000));
                Assert.Equal(BootOptimizationStage.Finished, bootApply.GetStatus().Stage);
            }
            finally
            {
                restorePoints.Release.Set();
                engine.Release.Set();
            }
        }

        // Exclusions: a file, a registry key and a cookie saved as Settings saves them are the ones the scanners' exclusions match.
        [Fact]
        public void ExcludedItemsAreMatchedByTheScanners()
        {
            var container = PaidUi(out var host);
            var lists = container.Resolve<IExclusionListServiceClient>();
            var types = new[] { ExclusionType.FilesAndFolders, ExclusionType.Registry, ExclusionType.Cookies };
            var kept = types.Select(t => lists.GetList(new GetExclusionListRequest { ExclusionType = t }).List).ToArray();
            var id = Guid.NewGuid().ToString("N");
            // Exact entries: wildcard entries are matched through the native definition loader (not here).
            var excluded = new[] { "/tmp/excluded-" + id, @"HKEY_CURRENT_USER\Software\" + id, "cookie-" + id };
            try
            {
                for (var i = 0; i < types.Length; i++)
                    lists.SetList(new SetExclusionListRequest(types[i], kept[i].Concat(new[] { excluded[i] })));
                var scanner = new Core.Host.Services.Utilities.CleanerExclusions();
                scanner.Init(host.Host);
                foreach (var t in new[] { ExclusionType.FilesIs, ExclusionType.RegistryIs, ExclusionType.PrivacyDatabaseValueIs })
                    scanner.Load(t, 0);
                Assert.True(scanner.Match(ExclusionType.FilesIs, excluded[0]));
                Assert.True(scanner.Match(ExclusionType.RegistryIs, excluded[1]));
                Assert.True(scanner.Match(ExclusionType.PrivacyDatabaseValueIs, excluded[2]));
            }
            finally
            {
                for (var i = 0; i < types.Length; i++)
                    lists.SetList(new SetExclusionListRequest(types[i], kept[i]));
            }
        }

        // Overview: the chart fill asks the host for each benefit and fills the chart of that key; space freed
        // comes from the repaired size.
        [Fact]
        public void OverviewChartsFill()
        {
            var container = PaidUi(out var host);
            var overview = (OneClickFixOverviewViewModel)container.Resolve<object>("OneClickFixOverviewViewModel");
            Assert.All(Enum.GetValues(typeof(UserBenefit)).Cast<UserBenefit>(), b => Assert.Contains(b, overview.BenefitsItems.Keys));

            var db = host.Host.Resolve<Infrastructure.Database.IDatabaseService>();
            var keys = new[] { "LastRepairRepairedSize", "LastRepairRepairedItems", "LastRepairTimestamp" }.Select(k => CleanerName.Junk + k).ToArray();
            var values = new long[] { 5000000, 7, Core.Common.Library.TimestampHelper.DateTimeToUnixTimestamp(DateTime.Now) };
            var old = keys.Select(k => db.Select("CleanerStatistics", new Dictionary<string, string> { { "Key", k } })).ToArray();
            var benefits = new Dictionary<string, string> { { "Type", ((int)UserBenefit.FreedupSpaceMb).ToString() } };
            db.Delete("UserBenefits", benefits);
            try
            {
                for (var i = 0; i < keys.Length; i++)
                    Core.Host.Database.DbAccessHelper.WriteLongValue(db, "CleanerStatistics", keys[i], values[i]);
                var points = container.Resolve<IStatisticsServiceClient>().GetBenefits(new StatisticsGetBenefitsArgs { UserBenefit = UserBenefit.FreedupSpaceMb, MaxItemsCount = 5 }).Items;
                Assert.Equal(5000000, points.Last().Value);
            }
            finally
            {
                db.Delete("UserBenefits", benefits);
                for (var i = 0; i < keys.Length; i++)
                {
                    if (old[i].Any()) Core.Host.Database.DbAccessHelper.WriteLongValue(db, "CleanerStatistics", keys[i], long.Parse(old[i][0]["Value"]));
                    else db.Delete("CleanerStatistics", new Dictionary<string, string> { { "Key", keys[i] } });
                }
            }
        }

        // About: the update check polls while the host checks (the page waits while the answer reads PENDING), then
        // has the host's result.
        [Fact]
        public void UpdateCheckWaitsForTheHostsAnswer()
        {
            var container = PaidUi(out var host);
            host.Host.RegisterInstance<Core.Host.Interfaces.BackendInterfaces.IProductUpdateBackend>(new SlowUpdateCheck());
            var update = container.Resolve<IManualProductUpdateServiceClient>();
            Assert.Equal(EResponse.OK, update.Check().Response);
            Assert.Equal(EResponse.PENDING, update.GetStatus().Response);
            Assert.True(SpinWait.SpinUntil(() => update.GetStatus().Response != EResponse.PENDING, 10000));
            Assert.Equal(ManualProductUpdateResult.NOUPDATEAVAILABLE, update.GetStatus().Result);
        }

        // About: a check whose updater answers at once can end before the host stores its task; the next check is
        // still accepted (a few checks in 1000 were refused).
        [Fact]
        public void UpdateCheckAfterAQuickCheckIsAccepted()
        {
            var container = PaidUi(out var host);
            host.Host.RegisterInstance<Core.Host.Interfaces.BackendInterfaces.IProductUpdateBackend>(new SlowUpdateCheck { AtOnce = true });
            var update = container.Resolve<IManualProductUpdateServiceClient>();
            for (var i = 0; i < 5000; i++)
            {
                Assert.Equal(EResponse.OK, update.Check().Response);
                SpinWait.SpinUntil(() => update.GetStatus().Response != EResponse.PENDING, 10000);
            }
        }
    }
}
