/*
 * Builds nodes for a checkable drive or folder tree. The public constructor tries DrivePath.Parse
 * first. On success the node is a whole disk with one child per partition, made through the
 * private constructor. Otherwise it is one path with no children. Each node works out its display
 * text, UNC path, shell icon and whether it may be picked. The drive holding the system folder is
 * disabled unless enableSystemDrive is set. A static counter shared by all nodes numbers the
 * AutomationIds.
 */
using Dalrotia.SystemSpeedup.Core.Common.Library;
using Dalrotia.SystemSpeedup.UI.Common.Cleaners;
using Dalrotia.SystemSpeedup.UI.Resources.Text;
using Dalrotia.SystemSpeedup.UI.Styles.Standard;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows.Media;
using static Dalrotia.SystemSpeedup.Core.Common.Library.ShellIcon2;
using static Dalrotia.SystemSpeedup.UI.Common.Cleaners.Enums;

namespace Dalrotia.SystemSpeedup.UI.ViewModels
{
    public class FolderItem : INotifyPropertyChanged
    {
        private static int _instance = 0;

        public string DisplayPath { get; }

        public string UncPath { get; }

        public string RawPath { get; }

        /// <summary>
        /// Disk nodes use their raw description string. Plain paths and partition children, whose
        /// _drivePath is never set, use UncPath, which stays null for partitions without a letter.
        /// </summary>
        public string ShredPath
        {
            get
            {
                if (_drivePath == null)
                {
                    return UncPath;
                }

                return RawPath;
            }
        }

        public IEnumerable<FolderItem> SubItems { get; }

        public FolderItem Parent { get; }

        public ImageSource Icon { get; }

        public bool HasParent
        {
            get
            {
                return Parent != null;
            }
        }

        private bool _isChecked;
        public bool IsChecked
        {
            get
            {
                return _isChecked;
            }

            set
            {
                if (_isChecked != value)
                {
                    _isChecked = value;
                    if (PropertyChanged != null)
                    {
                        PropertyChanged(this, new PropertyChangedEventArgs("IsChecked"));
                    }
                }
            }
        }

        public bool IsEnabled { get; } = true;

        private DrivePath? _drivePath;

        public string AutomationId { get; }

        /// <summary>
        /// Accepts one character such as "D" or a root such as "D:\" whose first character is not
        /// '\0'. "D:" and "D:\Temp" fail the length test.
        /// </summary>
        public static bool IsValidDriveLetter(string drive)
        {
            if(string.IsNullOrWhiteSpace(drive))
            {
                return false;
            }

            return (drive.Length == 3 && drive.EndsWith(@":\") || drive.Length == 1) && drive[0] != '\0';
        }

        /// <summary>
        /// True only for a valid letter that matches the system folder's root, ignoring case, while
        /// enableSystemDrive is false. For example, 'c' against "C:\Windows\system32" gives root
        /// 'C', so it is true. Setting the flag makes every drive non-system.
        /// </summary>
        public static bool IsSystemDrive(char driveLetter, bool enableSystemDrive)
        {
            if (!IsValidDriveLetter(driveLetter.ToString()))
            {
                return false;
            }

            char systemDrive = System.IO.Path.GetPathRoot(Environment.GetFolderPath(Environment.SpecialFolder.System)).First();
            if (enableSystemDrive || char.ToLower(driveLetter) != char.ToLower(systemDrive))
            {
                return false;
            }

            return true;
        }

        public FolderItem(string path, bool isChecked, bool enableSystemDrive = false, FolderItem parent = null)
        {
            Parent = parent;

            RawPath = path;
            _drivePath = DrivePath.Parse(path);
            SubItems = (_drivePath.HasValue ? _drivePath.Value.Partitions : Enumerable.Empty<Partition>()).Select(p => new FolderItem(p, this, isChecked, enableSystemDrive)).ToArray();

            // For a disk this is its name and size. When parsing failed, the first call returns
            // null and the path formatter is used instead.
            DisplayPath = formatDisplayName(_drivePath) ?? formatDisplayName(path);
            UncPath = UNCPath.GetUniversalName(path);
            // A disk is disabled if any partition is the system drive. A plain path is disabled
            // only when it is that drive's root, such as "C:\".
            IsEnabled = _drivePath.HasValue ? !_drivePath.Value.Partitions.Any(p => p.IsSystemDrive(enableSystemDrive)) : !IsSystemDrive(path, enableSystemDrive);
            // Icon lookup failures are swallowed and leave Icon null. A disk takes the icon of its
            // lowest lettered partition's root.
            try
            {
                if (_drivePath.HasValue)
                {
                    Icon = ShellIcon2.GetIcon(GetPartitionPath(_drivePath.Value));
                }
                else
                {
                    Icon = ShellIcon2.GetIcon(path);
                }
            }
            catch { }

            IsChecked = isChecked;
            // The counter is static, so numbering runs on across every node made in the process,
            // children included.
            AutomationId = $"FolderItem{_instance++}";
        }

        private FolderItem(Partition p, FolderItem parent, bool isChecked, bool enableSystemDrive)
        {
            Parent = parent;

            RawPath = p.RawPath;
            SubItems = new FolderItem[0];
            DisplayPath = formatDisplayName(p);
            // Partitions without a usable letter are always disabled, and so is the system drive
            // unless enableSystemDrive is set.
            IsEnabled = p.IsValidDriveLetter() && !p.IsSystemDrive(enableSystemDrive);
            // UncPath and Icon are set only when there is a root path. If GetUniversalName throws,
            // the icon is skipped too.
            if (p.Path != string.Empty)
            {
                try
                {
                    UncPath = UNCPath.GetUniversalName(p.Path);
                    Icon = ShellIcon2.GetIcon(p.Path);
                }
                catch { }
            }

            IsChecked = isChecked;
            AutomationId = $"FolderItem{_instance++}";
        }

        private static bool IsSystemDrive(string path, bool enableSystemDrive)
        {
            return IsValidDriveLetter(path) && IsSystemDrive(path[0], enableSystemDrive);
        }

        private static string GetPartitionPath(DrivePath d)
        {
            // A disk with partitions E and D yields "D:\". With no lettered partition the result
            // falls back to "C:\".
            Partition partition = d.Partitions.Where(p => p.IsValidDriveLetter()).OrderBy(p => p.DriveLetter).DefaultIfEmpty(new Partition() { DriveLetter = 'C' }).FirstOrDefault();
            return $"{partition.DriveLetter}:\\";
        }

        public event PropertyChangedEventHandler PropertyChanged;

        private string formatDisplayName(DrivePath? drive)
        {
            if(drive == null)
            {
                return null;
            }

            var sizeConverter = new FileSizeConverter();
            string size = (string)sizeConverter.Convert(drive.Value.Size, null, null, null);

            return $"{drive.Value.Name} {size}";
        }

        private string formatDisplayName(Partition p)
        {
            var sizeConverter = new FileSizeConverter();
            string size = (string)sizeConverter.Convert(p.Size, null, null, null);
            // Without a name the text is the path, or the localized unknown label, followed by the
            // size. Otherwise it reads like "Data (D:\) size", and with no path the brackets are
            // left out.
            if(string.IsNullOrEmpty(p.Name))
            {                
                if(string.IsNullOrEmpty(p.Path))
                {
                    return $"{Localization.STR_UNKNOWN} {size}";
                }
                return $"{p.Path} {size}";
            }

            string parenPath = string.IsNullOrWhiteSpace(p.Path) ? string.Empty : $"({p.Path})";
            return $"{p.Name} {parenPath} {size}";
        }

        private string formatDisplayName(string path)
        {
            if (path == null)
            {
                return null;
            }

            try
            {
                // Only an exact drive root such as "C:\" matches. Any other path is returned as
                // given.
                var drive = DriveInfo.GetDrives().FirstOrDefault(d => d.RootDirectory.FullName == path);
                if (drive == null)
                {
                    return path;
                }

                long size = drive?.TotalSize ?? 0;
                var sizeConverter = new FileSizeConverter();
                string sizeText = (string)sizeConverter.Convert(size, null, null, null);

                string simple = $"{path} {sizeText}";

                try
                {
                    uint FILE_ATTRIBUTE_DIRECTORY = 0x00000010;
                    uint SHGFI_DISPLAYNAME = 0x000000200;
                    Interop.SHFileInfo shinfoCustom = new Interop.SHFileInfo();
                    // Asks the shell for the drive's display name. A zero return or an exception
                    // keeps the plain "path size" text.
                    if (Interop.SHGetFileInfo(path, FILE_ATTRIBUTE_DIRECTORY, out shinfoCustom, (uint)Marshal.SizeOf(shinfoCustom), SHGFI_DISPLAYNAME) != IntPtr.Zero)
                    {
                        return $"{shinfoCustom.szDisplayName} {sizeText}";
                    }
                }
                catch { }

                return simple;
            }
            catch { }

            // Reached when listing drives or reading TotalSize throws, for example for a drive
            // that isn't ready.
            return path;
        }
    }
}
