// Stand-in for LTR.IO.ImDisk, the .NET API of the ImDisk virtual disk driver (a Windows device driver, not rebuilt):
// only the members GameBooster's RAM-disk service calls. No driver is present here: there are no devices, creating
// one fails as it does on a machine without the driver, and removing one that does not exist does nothing.
using System;
using System.Collections.Generic;
using System.ComponentModel;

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
        public static List<int> GetDeviceList() => new List<int>();

        public static void CreateDevice(long diskSize, uint tracksPerCylinder, uint sectorsPerTrack, uint bytesPerSector, long imageOffset,
            ImDiskFlags flags, string fileName, bool nativePath, string mountPoint, ref uint deviceNumber, IntPtr statusControl)
        {
            throw new Win32Exception(2, "The ImDisk driver is not installed");
        }

        public static void RemoveMountPoint(string mountPoint) { }

        public static void RemoveDevice(uint deviceNumber) { }

        public static void ForceRemoveDevice(uint deviceNumber) { }
    }

    public static class ImDiskDriverInstaller
    {
        /// <summary>Installs the driver where it is missing; here there is no driver to install.</summary>
        public static void VerifyInstallation() { }
    }
}
