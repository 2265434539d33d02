// The file-tool bases and helpers the view models use and no first-commit file declares (written from their callers).
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Dalrotia.SystemSpeedup.Core.Services.Interface;
using Dalrotia.SystemSpeedup.Infrastructure.Presentation;
using Dalrotia.SystemSpeedup.UI.Common;

namespace Dalrotia.SystemSpeedup.Core.Common.Library
{
    /// <summary>The shell's icon of a file or drive; null where there is none.</summary>
    public static class ShellIcon2
    {
        public enum IconSize { small, large, Large = large }

        public enum ItemState { Undefined }

        public static ImageSource GetIcon(string path, IconSize size, ItemState state) => GetIcon(path, size);

        public static ImageSource GetIcon(string path, IconSize size = IconSize.small)
        {
            using (var icon = File.Exists(path) ? System.Drawing.Icon.ExtractAssociatedIcon(path) : null)
            {
                var side = size == IconSize.small ? 16 : 32;
                return icon == null ? null : System.Windows.Interop.Imaging.CreateBitmapSourceFromHIcon(icon.Handle, System.Windows.Int32Rect.Empty,
                    System.Windows.Media.Imaging.BitmapSizeOptions.FromWidthAndHeight(side, side));
            }
        }

        /// <summary>The file's associated icon, read off the UI thread (null when the file is gone).</summary>
        public static System.Drawing.Icon LoadIcon(string path) => File.Exists(path) ? System.Drawing.Icon.ExtractAssociatedIcon(path) : null;

        /// <summary>Turns a loaded icon into an image on the UI thread and frees the icon.</summary>
        public static ImageSource ConvertAndClosecon(System.Drawing.Icon icon)
        {
            if (icon == null) return null;
            using (icon)
            {
                return System.Windows.Interop.Imaging.CreateBitmapSourceFromHIcon(icon.Handle, System.Windows.Int32Rect.Empty,
                    System.Windows.Media.Imaging.BitmapSizeOptions.FromEmptyOptions());
            }
        }
    }

    /// <summary>Maps paths on network drives to their UNC form and back (mpr.dll); other paths stay as they are.</summary>
    public static class UNCPath
    {
        [DllImport("mpr.dll", CharSet = CharSet.Unicode)]
        private static extern int WNetGetConnection(string localName, StringBuilder remoteName, ref int length);

        private static string RemoteOf(string drive)
        {
            try
            {
                var remote = new StringBuilder(512);
                int length = remote.Capacity;
                return WNetGetConnection(drive, remote, ref length) == 0 ? remote.ToString() : null;
            }
            catch (Exception)
            {
                return null; // no mpr.dll: no network drives
            }
        }

        public static string GetUniversalName(string path)
        {
            if (string.IsNullOrEmpty(path) || path.Length < 2 || path[1] != ':') return path;
            var remote = RemoteOf(path.Substring(0, 2));
            return remote == null ? path : remote + path.Substring(2);
        }

        public static string RemapToDriveLetter(string path)
        {
            if (string.IsNullOrEmpty(path) || !path.StartsWith(@"\\")) return path;
            foreach (var drive in DriveInfo.GetDrives().Where(d => d.DriveType == DriveType.Network))
            {
                var remote = RemoteOf(drive.Name.Substring(0, 2));
                if (remote != null && path.StartsWith(remote, StringComparison.OrdinalIgnoreCase))
                    return drive.Name.Substring(0, 2) + path.Substring(remote.Length);
            }
            return path;
        }
    }

    [Flags]
    public enum ThumbnailOptions { None = 0, BiggerSizeOk = 1, InMemoryOnly = 2, IconOnly = 4, ThumbnailOnly = 8, InCacheOnly = 16 }

    /// <summary>A preview of a file: the image itself scaled to fit, else its shell icon.</summary>
    public static class ThumbnailHelper
    {
        public static System.Drawing.Bitmap GetThumbnail(string fileName, int width, int height, ThumbnailOptions options)
        {
            System.Drawing.Image source;
            try { source = System.Drawing.Image.FromFile(fileName); }
            catch (Exception) { source = System.Drawing.Icon.ExtractAssociatedIcon(fileName).ToBitmap(); }
            using (source)
            {
                double scale = Math.Min((double)width / source.Width, (double)height / source.Height);
                return new System.Drawing.Bitmap(source, Math.Max(1, (int)(source.Width * scale)), Math.Max(1, (int)(source.Height * scale)));
            }
        }
    }
}

namespace Dalrotia.SystemSpeedup.UI.ViewModels
{
    using Dalrotia.SystemSpeedup.UI.Resources.Text;

    /// <summary>The folder page of a file-tool wizard, as its view reaches it.</summary>
    public interface IFolderSelectionViewModel
    {
        ObservableCollection<FolderItem> Items { get; }
        void UpdateCommand(string commandName);
    }

    /// <summary>
    /// The first page of a file-tool wizard: the fixed drives plus the folders the user added, checked as the service
    /// saved them last time (else drive C when PreselectDrive_C). Next saves the selection and goes to the type page.
    /// </summary>
    public abstract class FolderSelectionViewModel<TService, TMain> : ViewModel2, IFolderSelectionViewModel, IViewModelEvents
        where TService : IFileFinderService where TMain : FileFinderMainViewModel
    {
        [Microsoft.Practices.Unity.Dependency]
        public TService Service { get; set; }

        protected virtual bool PreselectDrive_C => false;

        /// <summary>List the drives and only the checked ones of the saved folders.</summary>
        protected virtual bool OnlyShowDrivesByDefault => false;

        public abstract string Title { get; set; }
        public abstract string SubTitle { get; set; }
        public abstract Canvas Icon { get; set; }
        public virtual string NextButtonText { get; set; } = Localization.Next;

        public ObservableCollection<FolderItem> Items { get; } = new ObservableCollection<FolderItem>();

        protected TMain Main => (TMain)Container.Resolve(typeof(object), typeof(TMain).Name);

        public ICommand BackCommand => GetCommand("BackCommand", () => Main.ExitToDashboard(true));

        public ICommand NextCommand => GetCommand("NextCommand", () =>
        {
            Service.SaveUserPathSelection(new FileFinderUserPathSelectionArgs { UserPathSelection = Items.ToDictionary(i => i.RawPath, i => i.IsChecked) });
            Main.NextPage();
        }, () => Items.Any(i => i.IsChecked));

        /// <summary>Adds a folder the user picked, checked.</summary>
        public ICommand AddFolderCommand => GetCommand("AddFolderCommand", () =>
        {
            var dialog = (IFolderBrowserDialog)Container.Resolve(typeof(IFolderBrowserDialog), null);
            if (dialog.ShowDialog() == true && Items.All(i => !string.Equals(i.RawPath, dialog.SelectedPath, StringComparison.OrdinalIgnoreCase)))
                Items.Add(new FolderItem(dialog.SelectedPath, true, true));
            UpdateCommand("NextCommand");
        });

        public virtual bool OnShowView()
        {
            Items.Clear();
            var saved = Service.GetUserPathSelection()?.UserPathSelection ?? new Dictionary<string, bool>();
            var drives = DriveInfo.GetDrives().Where(d => d.DriveType == DriveType.Fixed && d.IsReady).Select(d => d.Name);
            var paths = drives.Concat(saved.Where(p => p.Value || !OnlyShowDrivesByDefault).Select(p => p.Key)).Distinct(StringComparer.OrdinalIgnoreCase);
            foreach (var path in paths)
            {
                bool isChecked = saved.TryGetValue(path, out var value) ? value : saved.Count == 0 && PreselectDrive_C && path.StartsWith("C:", StringComparison.OrdinalIgnoreCase);
                Items.Add(new FolderItem(path, isChecked, true));
            }
            UpdateCommand("NextCommand");
            return true;
        }

        public virtual void OnHideView() { }
    }
}

namespace Dalrotia.SystemSpeedup.UI.ViewModels
{
    /// <summary>A node of the large-folder tree: a folder's total size, its own files' size and its share of the parent.
    /// The sub-folders are fetched from the service on first expand.</summary>
    public class LargeFolder : NotifyingItem
    {
        private readonly long[] _folders;
        private bool _loaded;

        public LargeFolder(long id, LargeFolder parentFolder)
        {
            Id = id;
            Parent = parentFolder;
            LargeFolderFinderService = parentFolder?.LargeFolderFinderService;
        }

        public LargeFolder(LargeFolderInfo info, LargeFolder parentFolder) : this(info.ItemIdWithDriveId, parentFolder)
        {
            UncFullPath = info.FullPath;
            LastPath = info.Name;
            IsDirectory = info.IsDirectory;
            FileCount = info.RecursiveFileCount;
            Size = info.IsDirectory ? info.RecursiveSize : info.Size;
            FilesSize = info.Size;
            SizePercentage = info.SizePercentage;
            _folders = info.Folders ?? new long[0];
            SubItems = new ObservableCollection<LargeFolder>();
            if (info.IsDirectory && (_folders.Length > 0 || info.FileCount > 0)) SubItems.Add(null); // expander until loaded
        }

        public ILargeFolderFinderServiceClient LargeFolderFinderService { get; set; }
        public long Id { get; }
        public LargeFolder Parent { get; }
        public string UncFullPath { get; set; }
        public string LastPath { get; set; }
        public bool IsDirectory { get; set; }
        public bool IsContextMenuDisabled { get; set; }
        public uint FileCount { get; set; }
        public long Size { get; set; }
        public long FilesSize { get; set; }
        public float SizePercentage { get; set; }
        public ObservableCollection<LargeFolder> SubItems { get; set; }

        /// <summary>Replaces the expander with the sub-folders, largest first, and a node for the folder's own files.</summary>
        public virtual void UpdateSubItems()
        {
            if (_loaded || !IsDirectory) return;
            _loaded = true;
            var children = _folders.Select(id => LargeFolderFinderService.GetFolderInfo(new LargeFolderFinderGetItemInfoArgs { ItemIdWithDriveId = id }))
                .Where(r => r.Response == EResponse.Done && r.Info != null).Select(r => new LargeFolder(r.Info, this)).OrderByDescending(f => f.Size).ToList();
            SubItems.Clear();
            children.ForEach(SubItems.Add);
            if (FilesSize > 0) SubItems.Add(new LargeFolderFilesNode(Id, this, FileCount - (uint)children.Sum(c => c.FileCount)));
        }
    }
}

namespace Dalrotia.SystemSpeedup.UI.ViewModels
{
    /// <summary>shell32's SHGetFileInfo, for the shell's display names of drives.</summary>
    internal static class Interop
    {
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        public struct SHFileInfo
        {
            public IntPtr hIcon;
            public int iIcon;
            public uint dwAttributes;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)] public string szDisplayName;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 80)] public string szTypeName;
        }

        [DllImport("shell32.dll", CharSet = CharSet.Unicode)]
        public static extern IntPtr SHGetFileInfo(string path, uint fileAttributes, out SHFileInfo info, uint size, uint flags);
    }
}
