using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Dalrotia.Optimizer.Core.Host.Database;
using Dalrotia.Optimizer.Core.Services.Interface;
using Dalrotia.Optimizer.Infrastructure.Database;
using Microsoft.Practices.Unity;
using Xunit;

namespace Dalrotia.Optimizer.UI.Tests
{
    /// <summary>The boot optimizer's jobs on the host's services (030's Module): scan into the boot store, optimize behind a snapshot, the dashboard's boot history.</summary>
    public class BootScanOptimizeHistoryTests
    {
        private static readonly int Session = System.Diagnostics.Process.GetCurrentProcess().SessionId;

        private static IUnityContainer PaidHost()
        {
            var host = new HostLoopback().Host;
            host.RegisterInstance<ILicenseServiceHost>(host.Resolve<HostAnswersTests.PaidLicence>());
            return host;
        }

        private const string Run = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Run";

        // Writes two Run values, runs a paid boot scan and answers the found items' titles by id.
        private static Dictionary<long, string> ScanRunEntries(IUnityContainer host, string name)
        {
            using (var key = Microsoft.Win32.Registry.LocalMachine.CreateSubKey(Run))
            {
                key.SetValue(name, "/bin/sh -c true");
                key.SetValue(name + "B", "/bin/true");
            }
            var scan = host.Resolve<IBootScanServiceHost>();
            Assert.Equal(EResponse.Success, scan.Analyze(new BootScanAnalyzeArgs { SessionId = Session }).Response);
            Assert.True(SpinWait.SpinUntil(() => scan.GetStatus().Response == EResponse.Finished, 60000));
            var store = host.Resolve<IBootStoreServiceHost>();
            return store.GetItems(new BootStoreGetClearItemsArgs { Location = BootStoreLocation.Optimizable }).ItemIds
                .ToDictionary(id => id, id => store.GetItem(new BootStoreGetDeleteArgs { Location = BootStoreLocation.Optimizable, ItemId = id }).Item.Title);
        }

        private static void RemoveRunEntries(string name)
        {
            using (var key = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(Run, true))
            {
                key.DeleteValue(name, false);
                key.DeleteValue(name + "B", false);
            }
        }

        // A paid boot scan reads the machine's Run values and stores them as boot items, but for the one the user
        // excluded (a "group;title;location" record in the Boot list, as the settings page keeps it; group 1 is the Run key).
        [Fact]
        public void BootScanStoresTheRunEntries()
        {
            var name = "Boot44a" + Guid.NewGuid().ToString("N");
            var host = PaidHost();
            var exclusions = host.Resolve<IExclusionListServiceHost>();
            var kept = exclusions.GetList(new GetExclusionListRequest { ExclusionType = ExclusionType.Boot }).List;
            exclusions.SetList(new SetExclusionListRequest(ExclusionType.Boot, kept.Concat(new[] { "1;" + name + "B;HKLM\\" + Run })));
            try
            {
                var titles = ScanRunEntries(host, name).Values;
                Assert.Contains(name, titles);
                Assert.DoesNotContain(name + "B", titles);
            }
            finally
            {
                exclusions.SetList(new SetExclusionListRequest(ExclusionType.Boot, kept));
                RemoveRunEntries(name);
            }
        }

        // A paid boot optimize of a found item first takes a restore snapshot that lists the item with its states; restoring it
        // undoes the change (a removed entry is first put back from its backup).
        [Theory]
        [InlineData(BootStoreItemState.Disabled)]
        [InlineData(BootStoreItemState.Removed)]
        public void BootOptimizeTakesASnapshot(BootStoreItemState state)
        {
            var name = "Boot44a" + Guid.NewGuid().ToString("N");
            try
            {
                var host = PaidHost();
                var id = ScanRunEntries(host, name).First(item => item.Value == name + "B").Key; // B (/bin/true) passes the restore's target check; Mono has one registry view: the 32-bit Run key lists it again
                var restore = host.Resolve<IBootRestoreServiceHost>();
                var before = restore.GetSnapshots().Snapshots.Select(s => s.Id).ToList();
                var optimize = new BootApplyOptimizeArgs { SessionId = Session, Mode = BootOptimizeMode.Manual, Items = new List<BootApplyOptimizeItem> { new BootApplyOptimizeItem { Id = id, NewState = state } } };
                Assert.Equal(EResponse.Success, host.Resolve<IBootApplyServiceHost>().Optimize(optimize).Response);
                Assert.True(SpinWait.SpinUntil(() => restore.GetSnapshots().Snapshots.Any(s => !before.Contains(s.Id)), 20000));
                var snapshot = restore.GetSnapshots().Snapshots.Single(s => !before.Contains(s.Id));
                Assert.True(Math.Abs((DateTime.UtcNow - snapshot.CreationTime).TotalMinutes) < 2);
                BootStoreSimpleItem item = null; // the snapshot lists every found item as it was; the optimized one takes its new state
                Assert.True(SpinWait.SpinUntil(() => (item = restore.GetSnapShotDetails(new BootRestoreSnapshotArgs { SnapshotId = snapshot.Id }).Items?
                    .FirstOrDefault(i => i.Title == name + "B" && i.OptimizedState == state)) != null, 20000));
                Assert.Equal(BootStoreItemState.Enabled, item.OriginalState);
                // the disable marks the Run value in StartupApproved (first byte 3), the remove deletes it; the snapshot's restore takes either back
                Func<bool> disabled = () => new[] { "Run", "Run32" }.Any(k => (Microsoft.Win32.Registry.LocalMachine.OpenSubKey(@"Software\Microsoft\Windows\CurrentVersion\Explorer\StartupApproved\" + k)?.GetValue(name + "B") as byte[])?[0] == 3)
                    || Microsoft.Win32.Registry.LocalMachine.OpenSubKey(Run)?.GetValue(name + "B") == null;
                Assert.True(SpinWait.SpinUntil(() => host.Resolve<IBootApplyServiceHost>().GetStatus().Response == EResponse.Completed, 20000)); // the optimize has ended: the snapshot is taken before the change
                Assert.True(disabled());
                Assert.Equal(EResponse.OK, restore.Restore(new BootRestoreSnapshotArgs { SnapshotId = snapshot.Id }).Response);
                Assert.False(disabled());
            }
            finally
            {
                RemoveRunEntries(name);
            }
        }

        // A restore whose boot store lock stays held by another update for the whole wait writes nothing back: it answers
        // an error and keeps the snapshot, which restores once the lock is free.
        [Fact]
        public void BootRestoreKeepsTheSnapshotWhenTheStoreLockIsNotTaken()
        {
            var host = new HostLoopback().Host;
            var restore = host.Resolve<IBootRestoreServiceHost>();
            var store = ((Core.Host.Services.BootRestoreService)restore).BootStoreService;
            var item = new BootStoreItem { Title = "Boot44a" + Guid.NewGuid().ToString("N"), TargetFile = "/bin/true", OriginalState = BootStoreItemState.Enabled };
            item.Publisher = item.UserName = item.TargetIcon = item.TargetArgs = item.SystemEntry = item.SystemPath = item.SystemRestore = "";
            store.AddItem(new BootStoreAddUpdateArgs { Location = BootStoreLocation.Found, Item = item });
            var found = new BootStoreGetClearItemsArgs { Location = BootStoreLocation.Found };
            var id = store.GetItems(found).ItemIds.First(i => store.GetItem(new BootStoreGetDeleteArgs { Location = BootStoreLocation.Found, ItemId = i }).Item.Title == item.Title);
            var locked = new BootStoreBeginEndUpdateArgs { Location = BootStoreLocation.SystemOptimized };
            try
            {
                var snapshot = restore.NewSnapshot(new BootRestoreNewSnapshotArgs { SessionId = Session });
                Assert.Equal(EResponse.Success, store.BeginUpdate(locked).Response);
                Assert.Equal(EResponse.RESPONSE_ERROR, restore.Restore(new BootRestoreSnapshotArgs { SnapshotId = snapshot.Id }).Response);
                Assert.Contains(restore.GetSnapshots().Snapshots, s => s.Id == snapshot.Id);
                store.EndUpdate(locked);
                Assert.Equal(EResponse.OK, restore.Restore(new BootRestoreSnapshotArgs { SnapshotId = snapshot.Id }).Response);
            }
            finally
            {
                store.DeleteItem(new BootStoreGetDeleteArgs { Location = BootStoreLocation.Found, ItemId = id });
            }
        }

        // The dashboard's history (its BootTimeService.GetHistory; the view model itself needs WPF's PresentationCore,
        // not under Mono) lists the stored boot times in seconds, newest first.
        [Fact]
        public void DashboardListsTheStoredBootTimes()
        {
            var container = HostedUiTests.UiContainer(out var host);
            var database = host.Host.Resolve<IDatabaseService>();
            var now = DateTime.UtcNow;
            var rows = Enumerable.Range(1, 3).Select(i => new Dictionary<string, string>
            {
                { BootOptimizerHistoryTableColumn.Date.ToString(), TableHelper.FromDateTime(now.AddMinutes(i - 4)) },
                { BootOptimizerHistoryTableColumn.BootTime.ToString(), (40 + i).ToString() },
                { BootOptimizerHistoryTableColumn.Optimized.ToString(), TableHelper.FromBool(false) },
            }).ToList();
            Assert.True(database.BulkInsert("BootOptimizerHistory", rows));
            try
            {
                var history = container.Resolve<IBootTimeServiceClient>().GetHistory(new BootTimeGetHistoryArgs { NumOfLastItems = 8 });
                Assert.Equal(new long[] { 43, 42, 41 }, history.Items.Take(3).Select(h => h.Duration));
            }
            finally
            {
                foreach (var row in rows)
                    database.Delete("BootOptimizerHistory", new Dictionary<string, string> { { BootOptimizerHistoryTableColumn.Date.ToString(), row[BootOptimizerHistoryTableColumn.Date.ToString()] } });
            }
        }
    }
}
