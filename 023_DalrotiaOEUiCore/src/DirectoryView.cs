// The folder browser the web UI's scripting object offers (IDirectoryView, ThisComputerItem; the
// first commit lacks DirectoryItem and DirectoryView).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Dalrotia.OE.UiCore
{
    /// <summary>
    /// One entry of the folder tree; HasSubFolders tells the view whether the entry can be expanded
    /// without listing it.
    /// </summary>
    public class DirectoryItem
    {
        public string Name { get; set; }
        public string Path { get; set; }
        public DirectoryItemType Type { get; set; }
        public bool HasSubFolders { get; set; }
    }

    /// <summary>Lists a folder's subfolders and the computer's drives; folders that can't be read are skipped.</summary>
    public class DirectoryView : IDirectoryView
    {
        public List<DirectoryItem> GetSubFolders(string path)
        {
            try
            {
                // Hidden and system folders are dropped. Each remaining folder is probed for
                // children, so listing n folders makes n extra directory reads.
                return new DirectoryInfo(path).GetDirectories()
                    .Where(d => (d.Attributes & (FileAttributes.Hidden | FileAttributes.System)) == 0)
                    .Select(d => new DirectoryItem { Name = d.Name, Path = d.FullName, Type = DirectoryItemType.Folder, HasSubFolders = HasSubFolders(d) })
                    .ToList();
            }
            catch (Exception e) when (e is IOException || e is UnauthorizedAccessException || e is ArgumentException)
            {
                // Missing, unreadable or malformed paths give an empty list. A null path lands
                // here as well, because ArgumentNullException is an ArgumentException.
                return new List<DirectoryItem>();
            }
        }

        public ThisComputerItem GetThisComputer()
        {
            var computer = new ThisComputerItem { Name = Environment.MachineName, Type = DirectoryItemType.MyComputer };
            // Drives that are not ready, such as an empty optical drive, are left out; reading
            // their root would throw.
            computer.Children.AddRange(DriveInfo.GetDrives().Where(d => d.IsReady).Select(d => new DirectoryItem
            {
                Name = d.Name,
                Path = d.RootDirectory.FullName,
                Type = DriveType(d),
                HasSubFolders = HasSubFolders(d.RootDirectory)
            }));
            return computer;
        }

        private static DirectoryItemType DriveType(DriveInfo drive)
        {
            // The drive holding the system directory is matched before its type is looked at. With
            // the system directory under C:\, the drive C:\ gets OperatingSystemDrive even though
            // it is Fixed.
            if (string.Equals(drive.RootDirectory.FullName, System.IO.Path.GetPathRoot(Environment.SystemDirectory), StringComparison.OrdinalIgnoreCase))
            {
                return DirectoryItemType.OperatingSystemDrive;
            }

            switch (drive.DriveType)
            {
                // Removable drives are listed as hard drives.
                case System.IO.DriveType.Fixed: case System.IO.DriveType.Removable: return DirectoryItemType.HardDrive;
                case System.IO.DriveType.Network: return DirectoryItemType.NetworkDrive;
                case System.IO.DriveType.CDRom: return DirectoryItemType.OpticalDrive;
                default: return DirectoryItemType.UnknownDrive;
            }
        }

        private static bool HasSubFolders(DirectoryInfo directory)
        {
            try
            {
                // Any stops at the first entry, so at most one child is read. An unreadable folder
                // counts as having none.
                return directory.EnumerateDirectories().Any();
            }
            catch (Exception e) when (e is IOException || e is UnauthorizedAccessException)
            {
                return false;
            }
        }
    }
}
