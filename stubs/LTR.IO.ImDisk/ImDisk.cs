// Stand-in for LTR.IO.ImDisk, the .NET API of the ImDisk virtual disk driver (a Windows device driver, not rebuilt):
// only the members GameBooster's RAM-disk service calls. It keeps the devices it creates (number, size, image, mount
// point) and lists them; creating one makes its mount point folder (an existing one must be empty), removing the mount
// point or the device undoes that, and what was written to the disk goes with it.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;

namespace LTR.IO.ImDisk
{
    [Flags]
    public enum ImDiskFlags : uint
    {
        TypeVM = 0x200,
        Removable = 0x40000
    }

    public static class ImDiskAPI
    {
        private class Device
        {
            public long Size;
            public string Image;
            public string MountPoint;
            public bool MadeMountPoint;
        }

        private static readonly SortedDictionary<uint, Device> _devices = new SortedDictionary<uint, Device>();

        public static List<int> GetDeviceList()
        {
            lock (_devices) return _devices.Keys.Select(n => (int)n).ToList();
        }

        /// <summary>deviceNumber UInt32.MaxValue takes the first free number, which comes back through it.</summary>
        public static void CreateDevice(long diskSize, uint tracksPerCylinder, uint sectorsPerTrack, uint bytesPerSector, long imageOffset,
            ImDiskFlags flags, string fileName, bool nativePath, string mountPoint, ref uint deviceNumber, IntPtr statusControl)
        {
            lock (_devices)
            {
                if (deviceNumber == UInt32.MaxValue)
                    for (deviceNumber = 0; _devices.ContainsKey(deviceNumber); deviceNumber++) { }
                if (_devices.ContainsKey(deviceNumber))
                    throw new Win32Exception(80, "Device " + deviceNumber + " exists");
                if (diskSize <= 0 && (fileName == null || !File.Exists(fileName)))
                    throw new Win32Exception(87, "No size and no image");
                if (!string.IsNullOrEmpty(mountPoint) && _devices.Values.Any(d => string.Equals(d.MountPoint, mountPoint, StringComparison.OrdinalIgnoreCase)))
                    throw new Win32Exception(183, mountPoint + " is in use");
                if (!string.IsNullOrEmpty(mountPoint) && Directory.Exists(mountPoint) && Directory.EnumerateFileSystemEntries(mountPoint).Any())
                    throw new Win32Exception(145, mountPoint + " is not empty");
                var device = new Device { Size = diskSize > 0 ? diskSize : new FileInfo(fileName).Length, Image = fileName, MountPoint = mountPoint };
                if (!string.IsNullOrEmpty(mountPoint) && !Directory.Exists(mountPoint))
                {
                    Directory.CreateDirectory(mountPoint);
                    device.MadeMountPoint = true;
                }
                _devices.Add(deviceNumber, device);
            }
        }

        /// <summary>Takes the mount point off its device: what was written to the disk goes, and a folder that this made.</summary>
        public static void RemoveMountPoint(string mountPoint)
        {
            lock (_devices)
            {
                var device = _devices.Values.FirstOrDefault(d => string.Equals(d.MountPoint, mountPoint, StringComparison.OrdinalIgnoreCase));
                if (device == null)
                    throw new Win32Exception(2, mountPoint + " is not a mount point");
                Unmount(device);
            }
        }

        public static void RemoveDevice(uint deviceNumber)
        {
            lock (_devices)
            {
                Device device;
                if (!_devices.TryGetValue(deviceNumber, out device))
                    throw new Win32Exception(2, "No device " + deviceNumber);
                Unmount(device);
                _devices.Remove(deviceNumber);
            }
        }

        /// <summary>As RemoveDevice, without asking a device in use to let go.</summary>
        public static void ForceRemoveDevice(uint deviceNumber) => RemoveDevice(deviceNumber);

        private static void Unmount(Device device)
        {
            if (!string.IsNullOrEmpty(device.MountPoint) && Directory.Exists(device.MountPoint))
            {
                if (device.MadeMountPoint)
                    Directory.Delete(device.MountPoint, true);
                else
                    foreach (var entry in new DirectoryInfo(device.MountPoint).EnumerateFileSystemInfos())
                        if (entry is DirectoryInfo folder) folder.Delete(true); else entry.Delete();
            }
            device.MountPoint = null;
            device.MadeMountPoint = false;
        }
    }

    public static class ImDiskDriverInstaller
    {
        /// <summary>Installs the driver where it is missing; here there is no driver to install.</summary>
        public static void VerifyInstallation() { }
    }
}
