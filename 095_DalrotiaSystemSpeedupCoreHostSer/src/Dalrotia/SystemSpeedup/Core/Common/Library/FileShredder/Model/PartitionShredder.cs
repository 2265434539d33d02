// The partition shredder engine that PartitionShredderService creates and no first-commit file declares;
// written from the service's calls and the event arguments it fills, beside the file shredder (HostLibraryTypes.cs), whose
// deletion methods (117) it overwrites with. The raw-volume layer of 117 (PartitionHandling, PhysicalDiskHandling:
// Windows volume handles, diskpart) is not in the build, so a path is wiped as a file stream: a partition image, or,
// for free space, a file as large as the free space of the folder's drive.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Management;
using Dalrotia.SystemSpeedup.Core.Common.Library.FileShredder.Model.PseudoRandomGenerators;

namespace Dalrotia.SystemSpeedup.Core.Common.Library.FileShredder.Model
{
    public delegate void PartitionShredderAllPhysicalDisksHandler(List<string> disks);

    public interface IPartitionShredder
    {
        event FileShredderStartHandler OnStart;
        event FileShredderProgressHandler OnProgress;
        event FileShredderDeletedHandler OnDeleted;
        event FileShredderFailedHandler OnFailed;
        event FileShredderFinishedHandler OnFinished;
        event PartitionShredderAllPhysicalDisksHandler OnAllPhysicalDisks;
        bool IsBusy();
        void Cancel();
        bool Start(ShredderMethods method, ShreddingFeature feature, List<string> paths, string shreddedDiskLabel);
        void QueryAllPhysicalDisks();
    }

    /// <summary>
    /// Overwrites each given partition (or the free space of its drive) with the passes of the chosen method, one run
    /// at a time on a background task; a true from OnProgress stops the run. Lists the physical disks through WMI.
    /// </summary>
    public class PartitionShredder : IPartitionShredder
    {
        private volatile bool _busy;
        private DeletionMethod _method;

        public event FileShredderStartHandler OnStart;
        public event FileShredderProgressHandler OnProgress;
        public event FileShredderDeletedHandler OnDeleted;
        public event FileShredderFailedHandler OnFailed;
        public event FileShredderFinishedHandler OnFinished;
        public event PartitionShredderAllPhysicalDisksHandler OnAllPhysicalDisks;

        public bool IsBusy() => _busy;

        public void Cancel() => _method?.Cancel();

        private static bool IsFreeSpace(ShreddingFeature feature) => feature == ShreddingFeature.FreeSpaceWiper || feature == ShreddingFeature.freespace;

        public bool Start(ShredderMethods method, ShreddingFeature feature, List<string> paths, string shreddedDiskLabel)
        {
            var deletion = Model.FileShredder.MethodFor(method);
            if (_busy || deletion == null || paths == null)
                return false;
            _busy = true;
            _method = deletion;
            if (PseudoRNDMGenManager.Instance.GetSelectedRNDMGen() == null)
                PseudoRNDMGenManager.Instance.RegisterPseudoRNDMGenerators(new RNGCryptoNumberGen(), true);
            TaskFactory.Start("PartitionShredder", () =>
            {
                var remaining = new List<string>();
                try
                {
                    OnStart?.Invoke(paths.Sum(p => IsFreeSpace(feature) ? FreeSpace(p) : (File.Exists(p) ? new FileInfo(p).Length : 0)));
                    foreach (var path in paths)
                    {
                        if (deletion.IsCanceled) { remaining.Add(path); continue; }
                        Wipe(deletion, feature, path);
                    }
                }
                finally
                {
                    _busy = false;
                    OnFinished?.Invoke(remaining);
                }
            });
            return true;
        }

        private static long FreeSpace(string path)
        {
            try { return new DriveInfo(Path.GetPathRoot(Path.GetFullPath(path))).AvailableFreeSpace; }
            catch (Exception) { return 0; }
        }

        private void Wipe(DeletionMethod deletion, ShreddingFeature feature, string path)
        {
            DeletionMethod.ProgressEventHandler progress = (size, pass, left) =>
            {
                if (OnProgress?.Invoke(path, size == 0 ? 1000 : 1000.0 * ((double)pass * size + size - left) / ((double)deletion.MethodPasses * size)) == true)
                    deletion.Cancel();
            };
            var file = IsFreeSpace(feature) ? Path.Combine(path, Path.GetRandomFileName()) : path;
            deletion.Progress += progress;
            try
            {
                using (var stream = new FileStream(file, IsFreeSpace(feature) ? FileMode.CreateNew : FileMode.Open, FileAccess.ReadWrite, FileShare.None))
                {
                    if (IsFreeSpace(feature))
                        stream.SetLength(FreeSpace(path));
                    deletion.OverwriteWithPasses(stream, stream.Length, PseudoRNDMGenManager.Instance.GetSelectedRNDMGen());
                }
                if (deletion.IsCanceled) OnFailed?.Invoke(path, DeletionErrors.Canceled);
                else OnDeleted?.Invoke(path);
            }
            catch (UnauthorizedAccessException) { OnFailed?.Invoke(path, DeletionErrors.PermissionDeniedFile); }
            catch (Exception) { OnFailed?.Invoke(path, DeletionErrors.DeleteFileFailedOthers); }
            finally
            {
                deletion.Progress -= progress;
                if (IsFreeSpace(feature)) File.Delete(file);
            }
        }

        /// <summary>The physical disks (WMI Win32_DiskDrive) by device id; none where WMI does not answer.</summary>
        public void QueryAllPhysicalDisks()
        {
            TaskFactory.Start("PartitionShredderDisks", () =>
            {
                var disks = new List<string>();
                try
                {
                    using (var searcher = new ManagementObjectSearcher(@"root\CIMV2", "SELECT * FROM Win32_DiskDrive"))
                        disks.AddRange(searcher.Get().OfType<ManagementObject>().Select(d => d["DeviceID"]?.ToString()).Where(d => !string.IsNullOrEmpty(d)));
                }
                catch (Exception ex)
                {
                    Log.Warning(LogModule.Shredder, "Physical disks not listed: " + ex.Message);
                }
                OnAllPhysicalDisks?.Invoke(disks);
            });
        }
    }
}
