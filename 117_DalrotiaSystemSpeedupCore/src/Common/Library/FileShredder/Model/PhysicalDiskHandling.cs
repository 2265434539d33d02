using Dalrotia.Optimizer.Common.Native.Security;
using Dalrotia.Optimizer.Common.Tools;
using Dalrotia.SystemSpeedup.Core.Common.Library.VirtualFileSystem;
using Microsoft.Win32.SafeHandles;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Management;
using System.Threading;

namespace Dalrotia.SystemSpeedup.Core.Common.Library.FileShredder.Model
{
    public class PhysicalDiskHandling : IPhysicalDiskHandling
    {
        /// <summary>
        /// separator for partitions of a disk string
        /// </summary>
        private const string PartitionSeparator = "~|~";

        /// <summary>
        /// separator for partition info
        /// </summary>
        private const string Separator = "~/~";

        /// <summary>
        /// creates a single temporary partition on the given disk for the purpose of shredding all unformatted space on that disk
        /// </summary>
        /// <param name="diskToConvert"></param>
        /// <param name="name"></param>
        /// <param name="size"></param>
        /// <returns></returns>
        public char ConvertDiskToSinglePartition(string diskToConvert, out string name, out long size)
        {
            // A one-character string or a path ending in ":\" is treated as a volume and is
            // handled by GetInfo. Only longer strings are looked up as whole-disk keys.
            if ((diskToConvert?.Length ?? 1) == 1 || diskToConvert.EndsWith(":\\"))
            {
                return GetInfo(diskToConvert[0], out name, out size);
            }

            // The key is the full string built by MakeDiskName, partition list included. The
            // caller must pass back exactly what GetDisks returned. Any change in the disk's
            // volumes, labels or sizes gives a different key and the lookup fails.
            if (!GetAllDisks().TryGetValue(diskToConvert, out ManagementObject disk))
            {
                throw new Exception("Disk not found @ " + diskToConvert);
            }

            if (!int.TryParse(disk["Index"]?.ToString() ?? "", out int diskNumber))
            {
                throw new Exception("Invalid disk @ " + diskToConvert);
            }

            long.TryParse(disk["Size"].ToString(), out size);
            name = DiskName(disk);

            var diskpard = new Process
            {
                StartInfo =
                {
                    UseShellExecute = false,
                    RedirectStandardOutput = true,
                    FileName = "C:\\Windows\\System32\\diskpart.exe",
                    RedirectStandardInput = true,
                    CreateNoWindow = true,
                    WindowStyle = ProcessWindowStyle.Hidden
                }
            };

            diskpard.Start();
            // The disk must be selected before "clean", because "clean" acts on the selected disk
            // and removes all of its partitions.
            diskpard.StandardInput.WriteLine(string.Format("select disk {0}", diskNumber));
            diskpard.StandardInput.WriteLine("clean");
            diskpard.StandardInput.WriteLine("create partition primary");
            // findShreddingVolume and RenameTempPartition find the new volume by this exact label,
            // so all three strings must stay identical.
            diskpard.StandardInput.WriteLine("format label=\"temporaryshreddingvolume\" fs=ntfs quick");
            diskpard.StandardInput.WriteLine("active");
            // "assign" gives the new volume a drive letter. Without one, GetDriveLetter yields
            // '\0'.
            diskpard.StandardInput.WriteLine("assign");
            // "exit" ends diskpart, so the output stream closes and ReadToEnd can return.
            diskpard.StandardInput.WriteLine("exit");
            // Output is drained before WaitForExit so a full output pipe cannot block the child
            // process while this side waits on it.
            string result = diskpard.StandardOutput.ReadToEnd();
            diskpard.WaitForExit(60 * 1000);

            // This is '\0' when no volume with the temporary label is found on the disk.
            char drive = GetDriveLetter(findShreddingVolume(disk));
            // Up to 20 probes, one second apart, about 20 seconds in all. The letter is returned
            // whether or not a lock was ever obtained.
            for (int i = 0; i < 20; i++)
            {
                Thread.Sleep(1 * 1_000);

                Log.Verbose(LogModule.Shredder, $"Trying to lock volume {drive}:\\");

                SafeFileHandle vHandle = VolumeHandling.OpenAndLock(drive, out long _);
                bool locked = !vHandle.IsInvalid && !vHandle.IsClosed;
                // The lock is only a probe that shows the new volume is usable. It is released at
                // once.
                VolumeHandling.Unlock(vHandle);

                if (locked) break;

                Log.Warning(LogModule.Shredder, $"Volume not lockable {drive}:\\");
            }
            return drive;
        }

        /// <summary>
        /// gets the drive letter of the given volume
        /// </summary>
        /// <param name="volume"></param>
        /// <returns></returns>
        private static char GetDriveLetter(ManagementObject volume)
        {
            // Logical disk DeviceIDs have the form "D:". Anything else, including a null volume,
            // gives '\0'.
            string driveLetter = volume?["DeviceID"]?.ToString() ?? "";

            //the drive letter must be composed of one character..
            if (driveLetter.Length != 2)
            {
                return '\0';
            }

            //..and a colon..
            if (driveLetter[1] != ':')
            {
                return '\0';
            }

            //..then the first character is the letter
            return driveLetter[0];
        }

        public IEnumerable<string> GetDisks()
        {
            return GetAllDisks().Keys;
        }

        public long GetSize(string p)
        {
            KeyValuePair<string, ManagementObject> all = GetAllDisks().FirstOrDefault(d => d.Key == p);

            // An unknown key or an unparsable size returns 0.
            if (all.Value == null || !long.TryParse(all.Value["Size"]?.ToString(), out long found))
            {
                return 0;
            }

            return found;
        }

        /// <summary>
        /// Find the temp volume created by shredding (if any) and rename it.
        /// Any volume changes made by shredding should be done in this class only.
        /// </summary>
        /// <param name="shreddedDiskLabel"></param>
        public void RenameTempPartition(string shreddedDiskLabel)
        {
            try
            {
                // The label must match the one given to "format" in ConvertDiskToSinglePartition.
                DriveInfo found = DriveInfo.GetDrives().FirstOrDefault(d => d.VolumeLabel == "temporaryshreddingvolume");

                if (found != null)
                {
                    found.VolumeLabel = shreddedDiskLabel;
                }
            }
            catch { /* Not a fatal error really */ }
        }

        private IReadOnlyDictionary<string, ManagementObject> GetAllDisks()
        {
            var disks = WmiQueries
                .GetObj("Win32_DiskDrive", WmiDeclarations.Win32_DiskDrive, true)
                .Where(d => d != null)
                .ToList();

            // ToDictionary throws if two disks produce the same description string.
            return disks.ToDictionary(d => MakeDiskName(d, disks), d => d);
        }

        /// <summary>
        /// checks whether the given drive letter is valid
        /// </summary>
        /// <param name="driveLetter"></param>
        /// <returns></returns>
        private bool IsValidDriveLetter(string driveLetter)
        {
            return !string.IsNullOrWhiteSpace(driveLetter) && driveLetter.Length == 1 && driveLetter != "\0";
        }

        /// <summary>
        /// gets the name of a given disk
        /// </summary>
        /// <param name="disk"></param>
        /// <returns></returns>
        private string DiskName(ManagementObject disk)
        {
            // An Index that cannot be parsed is shown as 0.
            int number = int.TryParse(disk["Index"]?.ToString() ?? "", out int index) ? index : 0;
            return string.Format("{0} ({1})", disk["Caption"], number);
        }

        /// <summary>
        /// Serializes information about disk and partitions.
        /// Use the same format as ParsePartitions and DiskStructure.
        /// </summary>
        /// <param name="disk">The disk in the string.</param>
        /// <param name="disks">The disks used to resolve interconnection.</param>
        /// <returns></returns>
        private string MakeDiskName(ManagementObject disk, List<ManagementObject> disks)
        {
            disk["Caption"]?.ToString();
            string diskSize = disk["Size"]?.ToString();
            string diskName = disk["DeviceID"]?.ToString();

            // This will be using a more complex type if needed.
            var partitions = new List<string>();

            // For each partition on this disk:
            WmiQueries.GetRelated(disk, "Win32_DiskPartition", WmiDeclarations.Win32_DiskPartition, true)
                .Where(pa => pa != null)
                .ForEach(pa =>
                {
                    // Create the volume-to-partition joins.
                    string[] vv = WmiQueries
                        .GetRelated(pa, "Win32_LogicalDisk", WmiDeclarations.Win32_LogicalDisk, true)
                        .Where(v => v != null)
                        .Select(v => MakePartitionName(pa, v))
                        .ToArray();

                    partitions.AddRange(vv);

                    // If there are no logical disks to match for this partition, it must be a special one we need to shred. (EFI or other)
                    if (vv.Any() == false)
                    {
                        partitions.Add(MakePartitionName(pa, null));
                    }
                });


            // This is a raw version of what can be achieved with reflection.
            // Json would be a smaller string, but not necessarily more readable.
            string ret = "<" + DiskName(disk) + ">;" +
                           "<" + diskSize + ">;" +
                           "<" + diskName + ">;" +
                           "<" + string.Join(PartitionSeparator, partitions) + ">";

            Log.Info(LogModule.Shredder, "disk info string: " + ret);
            return ret;
        }

        private string MakePartitionName(ManagementObject partition, ManagementObject volume)
        {
            string volumeLetter = GetDriveLetter(volume).ToString();
            string partSize = volume?["Size"]?.ToString() ?? partition["Size"]?.ToString(); // Size is not always queried, so we get it from the partition.
            string volumeName = volume?["VolumeName"]?.ToString() ?? partition["DeviceID"]?.ToString() ?? string.Empty; // Partition device ID should be like Disk 2, partition 3
            string fsType = volume?["FileSystem"]?.ToString() ?? partition["Type"]?.ToString() ?? string.Empty; // Special partitions do not have a file system. Get the GUID off the partition.

            // Fields are letter, name, file system and size, joined by Separator. For example
            // "D~/~Data~/~NTFS~/~400". For a partition without a volume, the letter is '\0' and
            // the name and type come from the partition.
            string ret = volumeLetter + Separator +
                         volumeName + Separator +
                         fsType + Separator +
                         partSize;

            Log.Info(LogModule.Shredder, "partition info string: " + ret);
            return ret;
        }

        /// <summary>
        /// gets the shredding temporary volume on a given disk
        /// </summary>
        /// <param name="disk"></param>
        /// <returns></returns>
        private ManagementObject findShreddingVolume(ManagementObject disk)
        {
            foreach (ManagementObject partition in WmiQueries.GetRelated(disk, "Win32_DiskPartition", WmiDeclarations.Win32_DiskPartition, true))
            {
                foreach (ManagementObject volume in WmiQueries.GetRelated(partition, "Win32_LogicalDisk", WmiDeclarations.Win32_LogicalDisk, true))
                {
                    if (volume != null && volume["VolumeName"].ToString() == "temporaryshreddingvolume")
                    {
                        return volume;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Returns the volumes that make up the phisical disk.
        /// </summary>
        /// <param name="disk"></param>
        /// <returns></returns>
        public IEnumerable<char> ParseDiskPartitions(string disk)
        {
            if (string.IsNullOrEmpty(disk)) { return Enumerable.Empty<char>(); }

            // Splitting on ">;<" leaves a stray '<' on the first field and a stray '>' on the
            // last. Trim removes them.
            string[] parsed = disk.Split(new string[] { ">;<" }, StringSplitOptions.RemoveEmptyEntries)
                                  .Select(p => p.Trim('<', '>'))
                                  .ToArray();

            // A string not in the four-field format is taken to start with its drive letter, and
            // only that letter is returned.
            if (disk.StartsWith("<") == false || parsed.Length != 4) // old format
            {
                return new[] { disk.First() };
            }

            return parsed[3]
                .Split(new string[] { PartitionSeparator }, StringSplitOptions.None)
                .Where(p => string.IsNullOrWhiteSpace(p) == false)
                .Select(p => p.Split(new string[] { Separator }, StringSplitOptions.None).FirstOrDefault()?.FirstOrDefault() ?? '\0');
        }

        public bool IsDisk(string path)
        {
            // This uses the same test as ConvertDiskToSinglePartition, so a drive letter or root
            // path is never reported as a disk.
            if ((path?.Length ?? 1) == 1 || path.EndsWith(":\\"))
            {
                return false;
            }

            return GetAllDisks().TryGetValue(path, out ManagementObject _);
        }

        public char GetInfo(char driveletter, out string name, out long size)
        {
            ManagementObject volume = WmiQueries.GetObj("Win32_LogicalDisk", WmiDeclarations.Win32_LogicalDisk, false).Where(v => v != null)
                                                .FirstOrDefault(v => v["DeviceID"].ToString() == string.Format("{0}:", driveletter.ToString().ToUpper()[0]));

            ManagementObject partition = WmiQueries.GetObj("Win32_DiskPartition", WmiDeclarations.Win32_DiskPartition, false).Where(p => p != null)
                                                   .FirstOrDefault(p => WmiQueries.GetRelated(p, "Win32_LogicalDisk", WmiDeclarations.Win32_LogicalDisk, false)
                                                                    .Any(v => v?["DeviceID"].ToString() == volume?["DeviceID"].ToString()));

            // The volume may lack a size, or there may be no matching volume. In that case the
            // size of the partition holding it is used.
            string volumeSize = volume?["Size"]?.ToString();
            if (volumeSize == null)
            {
                volumeSize = partition["Size"]?.ToString() ?? string.Empty;
            }

            // An unparsable or empty size leaves size at 0.
            long.TryParse(volumeSize, out size);

            name = volume?["VolumeName"]?.ToString() ?? string.Empty;

            if (string.IsNullOrEmpty(name) == false)
            {
                // For example "Data (D:\)". Without a label the name is just "D:\".
                name = string.Format("{0} ({1}:\\)", name, driveletter);
            }
            else
            {
                name = string.Format("{0}:\\", driveletter);
            }

            return driveletter;
        }

        /// <summary>
        /// find the ManagementObj that holds the given volume
        /// </summary>
        /// <param name="volume"></param>
        /// <returns></returns>
        private ManagementObject findContainingPartition(ManagementObject volume)
        {
            return WmiQueries.GetRelated(volume, "Win32_DiskPartition", WmiDeclarations.Win32_DiskPartition, false).FirstOrDefault();
        }
    }
}
