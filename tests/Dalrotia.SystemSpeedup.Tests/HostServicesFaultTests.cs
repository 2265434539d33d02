using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using Dalrotia.SystemSpeedup.Core.Common.Library.VirtualFileSystem;
using Dalrotia.SystemSpeedup.Core.Services.Interface;
using Dalrotia.SystemSpeedup.Infrastructure.Database;
using Microsoft.Practices.Unity;
using Xunit;

namespace Dalrotia.SystemSpeedup.Tests
{
    /// <summary>Host services (095) as the host Module joins them: cases of faults.</summary>
    public class HostServicesFaultTests : HostModuleTests
    {
        private readonly int _session = Process.GetCurrentProcess().SessionId;

        [Fact] // scan results page: a subcategory of unchecked expert rules keeps its warning and is not default-checked
        public void Cleaner_items_mark_an_unchecked_expert_subcategory()
        {
            _container.Resolve<IDatabaseService>().Insert("CleanerFileItems", new Dictionary<string, string>
            {
                { "Backend", "Junk" }, { "RuleCategory", "STR_CAT_TEMP" }, { "RuleSubcategory", "STR_SUB_EXPERT" }, { "RuleChecked", "0" }, { "UserChecked", "0" },
                { "Path", "/tmp" }, { "FileName", "x.log" }, { "FileSize", "10" }, { "Attributes", "0" }, { "ItemsCount", "1" }, { "Warning", "careful" }, { "EntryKey", "x.log" },
            });
            var items = _container.Resolve<ICleanerItemsServiceHost>(CleanerName.Junk.ToString());
            Assert.Equal(EResponse.Success, items.QueryCategoryResults().Response);
            CleanerItemsQueryCategoriesResultResponse result;
            while ((result = items.GetQueryCategoriesResult()).Response == EResponse.Running) Thread.Sleep(20);
            var subcategory = Assert.Single(Assert.Single(result.Data).Subcategories);
            Assert.Equal("careful", subcategory.Warning);
            Assert.False(subcategory.DefaultChecked);
        }

        [Fact] // undo: a restore snapshot that holds no items restores as nothing to do, not as a failure
        public void Restore_of_an_empty_snapshot_is_no_failure()
        {
            var restore = _container.Resolve<IRestoreServiceHost>();
            var snapshot = restore.NewSnapshot(new RestoreNewSnapshotArgs { SessionId = _session, RestoreType = RestoreType.registry });
            Assert.Equal(EResponse.success, snapshot.Response);
            Assert.NotEqual(EResponse.failure, restore.Restore(new RestoreSnapshotArgs { SnapshotId = snapshot.SnapshotId }).Response);
        }

        [Fact] // one-click scan: a Cancel while no scan runs does not cancel the scan started next
        public void Master_scan_is_not_cancelled_by_an_earlier_idle_cancel()
        {
            var master = _container.Resolve<IMasterScannerServiceHost>();
            master.Cancel();
            Assert.Equal(EResponse.Success, master.Start(new MasterServiceStartScanArgs { SessionId = _session, Mode = MasterScannerMode.OneClickFix }).Response);
            var status = master.GetStatus();
            for (var i = 0; i < 300 && status.Response == EResponse.InProgress; i++, status = master.GetStatus()) Thread.Sleep(100);
            Assert.Equal(EResponse.Finished, status.Response);
        }

        [Fact] // large file finder: a clean whose selection names a file twice ends, and the finder scans again
        public void Large_file_clean_of_a_doubled_or_stale_selection_leaves_the_finder_usable()
        {
            var tree = Path.Combine(_dir, "tree");
            Directory.CreateDirectory(tree);
            using (var stream = File.OpenWrite(Path.Combine(tree, "big.iso")))
                stream.SetLength(12 << 20);
            var finder = _container.Resolve<ILargeFileFinderServiceHost>();
            var scan = new LargeFileFinderStartScanArgs { SessionId = _session, SearchPaths = new List<string> { tree }, FileTypes = new List<KnownFileTypes> { KnownFileTypes.Other } };
            Assert.Equal(EResponse.Ok, finder.StartScan(scan).Response);
            for (var i = 0; i < 600 && finder.QueryProgress().Response != EResponse.Finished; i++) Thread.Sleep(50);
            var id = Assert.Single(finder.QueryScanResult().LargeFiles).Id;

            Assert.Equal(EResponse.Ok, finder.StartClean(new LargeFileFinderStartCleanArgs { SelectedFileIds = new List<long> { id, id, id + 1000 } }).Response);
            for (var i = 0; i < 200 && finder.QueryProgress().Response != EResponse.Finished; i++) Thread.Sleep(50);
            Assert.Equal(EResponse.Finished, finder.QueryProgress().Response);
            Thread.Sleep(200); // the clean's task clears itself right after its last progress
            Assert.Equal(EResponse.Ok, finder.StartScan(scan).Response);
        }

        private class HeldRestoreBackend : ISystemRestoreBackend
        {
            public readonly ManualResetEventSlim Release = new ManualResetEventSlim();
            public int StartCreate(string name) { Release.Wait(5000); return 0; }
            public int FinishCreate() => 0;
            public List<SystemRestorePoint> GetRestorePoints() => new List<SystemRestorePoint>();
            public bool Restore(int sequenceNumber) => false;
            public bool Remove(int sequenceNumber) => false;
        }

        [Fact] // restore point: a start or finish asked for while a start still runs is refused, and its answer says so
        public void Restore_point_request_during_another_is_refused()
        {
            var backend = new HeldRestoreBackend();
            _container.RegisterInstance<ISystemRestoreBackend>(backend);
            var restore = _container.Resolve<ISystemRestoreServiceHost>();
            Assert.Equal(SystemRestoreResult.Busy, restore.StartCreate(new SystemRestoreStartCreateArgs { Name = "first" }).Result);

            Assert.Equal(SystemRestoreResult.Failed, restore.StartCreate(new SystemRestoreStartCreateArgs { Name = "second" }).Result);
            Assert.Equal(SystemRestoreResult.Failed, restore.FinishCreate().Result);
            backend.Release.Set();
            Assert.True(SpinWait.SpinUntil(() => restore.GetCreateStatus().Status == SystemRestoreCreateStatus.Done, 3000));
        }
    }
}
