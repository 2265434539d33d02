/*
 * Serializable game record shared by the services and the WPF UI, raising PropertyChanged for the
 * values the UI binds to. IconImage builds an ImageSource on demand from PathIcon and caches it.
 * It handles PNG files, .ico files, pack URIs, and executables or shortcuts, and falls back to a
 * default icon. DisplayName shortens long names and PercentMinFreeRam ignores values outside 10 to
 * 90.
 */
using System;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using IWshRuntimeLibrary;

namespace Dalrotia.GameBooster.Core.Contracts
{
    [Serializable]
    public class Game : INotifyPropertyChanged
    {
        /// <summary>
        /// Every string starts empty and PathIcon starts at the default icon, so IconImage and
        /// GameComparer meet no null strings on a new Game. PercentMinFreeRam stays at 0, a value
        /// its own setter would refuse.
        /// </summary>
        public Game()
        {
            StartMode = StartModes.Unknown;
            DisplayName = "";
            Name = "";
            Publisher = "";
            PathIcon = DefaultIconPath;
            LauncherId = 0;
            GameSize = 0;
            ExecutablePath = "";
            FolderPath = "";
            PathRamDisk = "";
            PathSaveGames = "";
        }

        /// <summary>
        /// Alias names share numbers with the primary members: Standalone and Executable equal
        /// Local (1), Url and WinStoreApp equal Uri (7), and Process equals Other (9). BigFishApp
        /// equals BigFish, so GameComparer's BigFish rule also covers it.
        /// </summary>
        public enum StartModes
        {
            Unknown,
            Local,
            Manual,
            Steam,
            Battlenet,
            Origin,
            UPlay,
            Uri,
            BigFish,
            // The names the detection, start and view-model code use.
            Other,
            Dynamic,
            Standalone = Local,
            Executable = Local,
            Url = Uri,
            WinStoreApp = Uri,
            BigFishApp = BigFish,
            Uplay = UPlay,
            UplayApp = UPlay,
            EAApp = Origin,
            BlizzardApp = Battlenet,
            Process = Other
        }
        public StartModes StartMode { get; set; }

        public long Id { get; set; }
       
        private const string DefaultIconPath = "pack://application:,,,/Dalrotia.GameBooster.UI.Styles;component/Images/Icon/DefaultGame.ico";
        
        private string _displayName;
        public string DisplayName { get
            {
                return _displayName;
            }
            set
            {
                // Names over 35 characters become the first 32 plus "...", 35 in all; for example,
                // 40 characters in gives 35 out. A null value throws on Length, and no change
                // event is raised.
                if (value.Length > 35)
                {
                    _displayName = value.Substring(0, 32) + "...";
                    return;
                }
                _displayName = value;
            } }
        public string Name { get; set; }
        public string Publisher { get; set; }
        public DateTime LastPlayed { get; set; }

        private string _pathIcon;
        public string PathIcon { get { return _pathIcon; }
            // Raises IconImage's change rather than PathIcon's. The cache isn't cleared, so a
            // non-default icon cached earlier is still returned after PathIcon changes.
            set
            {
                _pathIcon = value;
                OnPropertyChanged("IconImage");
            } }

        // object, not ImageSource: a WPF-typed field keeps Game from loading where WPF is absent (the host under Mono).
        private object _icon;

        /// <summary>
        /// The string must be an absolute URI, such as a pack URI; a relative path throws
        /// UriFormatException.
        /// </summary>
        private ImageSource GetIconFromUri(string uri)
        {
            return new BitmapImage(new Uri(uri, UriKind.Absolute));
        }

        /// <summary>
        /// Returns null when the file is missing or its extension is neither .exe nor .lnk (checked
        /// case-insensitively). For a shortcut whose target exists it returns the target's icon;
        /// otherwise it returns the icon associated with the .lnk itself.
        /// </summary>
        private Icon GetIconFromBinFile(string fileName)
        {
            if (File.Exists(fileName))
            {
                if (fileName.EndsWith(".exe", StringComparison.InvariantCultureIgnoreCase))
                    return Icon.ExtractAssociatedIcon(fileName);
                if (fileName.EndsWith(".lnk", StringComparison.InvariantCultureIgnoreCase))
                {
                    // CreateShortcut on an existing .lnk path reads that shortcut, which exposes
                    // TargetPath.
                    var shell = new WshShell();
                    var shortcut = (IWshShortcut) shell.CreateShortcut(fileName);
                    if (shortcut != null && File.Exists(shortcut.TargetPath))
                        return Icon.ExtractAssociatedIcon(shortcut.TargetPath);
                    else
                        return Icon.ExtractAssociatedIcon(fileName);
                }
            }
            return null;
        }

        /// <summary>
        /// Loads a .ico file from disk, or returns null when the file is missing.
        /// </summary>
        private Icon GetIconFromIcoFile(string fileName)
        {
            if (File.Exists(fileName))
                return new Icon(fileName);
            return null;
        }

        [SuppressMessage("Microsoft.Usage", "CA2202:Do not dispose objects multiple times")]
        public ImageSource IconImage
        {
            get
            {
                if (_icon != null)
                // when the icon is not a simple bitmapimage then it's not the default icon
                {
                    var image = _icon as BitmapImage;
                    // The cache is kept unless it is a BitmapImage from a pack URI. So the default
                    // icon, which GetIconFromUri caches with its pack source, is rebuilt on every
                    // read.
                    if (image == null || image.UriSource == null || !image.UriSource.ToString().Contains("pack://application"))
                        return (ImageSource)_icon;
                }
        
                // if not the default icon, then load icon from file
                Icon ico;
                
                // These EndsWith checks are case-sensitive. For example, "icon.PNG" skips this
                // branch and goes to GetIconFromBinFile, which returns null for it, so the default
                // icon is shown.
                if (PathIcon.EndsWith(".png") && File.Exists(PathIcon))
                {
                    var image = new BitmapImage();
                    image.BeginInit();
                    image.UriSource = new Uri(PathIcon);
                    image.EndInit();
                    // PNG images are returned without being stored in _icon, so a PNG file is
                    // loaded again on every read.
                    return image;
                }
                // Anything not ending in ".ico", including paths with no extension, goes to the
                // exe and shortcut extractor.
                if (!PathIcon.EndsWith(".ico"))
                {
                    ico = GetIconFromBinFile(PathIcon);
                }
                else
                {
                    // A .ico pack URI, such as DefaultIconPath on a new Game, is loaded as a
                    // resource and not read from disk.
                    if(PathIcon.IndexOf("pack://application", 0, StringComparison.InvariantCultureIgnoreCase) != -1)
                    {
                        _icon = GetIconFromUri(PathIcon);
                        return (ImageSource)_icon;
                    }
                    ico = GetIconFromIcoFile(PathIcon);
                }

                if (ico == null)
                {
                    // Missing or unsupported file; the default cached here is replaceable on the
                    // next read, per the pack check above.
                    _icon = GetIconFromUri(DefaultIconPath);
                }
                else
                {
                    using (Bitmap tempImage = ico.ToBitmap())
                    {
                        // Converts the System.Drawing icon for WPF by re-encoding it as PNG into a
                        // memory stream; only the temporary Bitmap is disposed.
                        var stream = new MemoryStream();
                        tempImage.Save(stream, ImageFormat.Png);
                        _icon = BitmapFrame.Create(stream);
                    }
                }

                return (ImageSource)_icon;
            }
            set
            {
                // A stored image that isn't a pack-URI BitmapImage is returned as-is, without
                // looking at PathIcon; storing null makes the next read rebuild from PathIcon.
                _icon = value;
            }
        }

        /// <summary>
        /// Nullable, though the constructor sets it to 0. GameComparer compares it only for Steam
        /// games.
        /// </summary>
        public long? LauncherId { get; set; }

        private bool _isFavorite;
        public bool IsFavorite {
            get
            {
                return _isFavorite;
            }
            set
            {
                _isFavorite = value;
                OnPropertyChanged("IsFavorite");
            } }

        private bool _isChecked;
        public bool IsChecked
        {
            get
            {
                return _isChecked;
            }
            set
            {
                _isChecked = value;
                OnPropertyChanged("IsChecked");
            }
        }


        private bool _isOptimized;
        public bool IsOptimized {
            get
            {
                return _isOptimized;
            }
            set
            {
                _isOptimized = value;
                OnPropertyChanged("IsOptimized");
            } }
        public DateTime LastOptimization { get; set; }

        private bool _isRunning;
        public bool IsRunning
        {
            get
            {
                return _isRunning;
            }
            set
            {
                _isRunning = value;
                OnPropertyChanged("IsRunning");
            }
        }

        private long _gameSize;
        public long GameSize { get
            {
                return _gameSize;
            }
            set { _gameSize = value; 
                OnPropertyChanged("GameSize");} }
        public DateTime SizeTimestamp { get; set; }

        public string ExecutablePath { get; set; }
        public string FolderPath { get; set; }

        public bool RamDiskAvailable { get; set; }


        /// <summary>
        /// Is there a propchange
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Public, so other code can raise a change for any property name, the way PathIcon does
        /// for IconImage.
        /// </summary>
        public void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
        private bool _useRamDisk;

        public bool UseRamDisk
        {
            get
            {
                return _useRamDisk;
            }
            set
            {
                _useRamDisk = value;
                OnPropertyChanged("UseRamDisk");
            }
        }
        public string BackgroundPicture { get; set; }
        public string PathRamDisk { get; set; }
        public string PathSaveGames { get; set; }

        private int _percentMinFreeRam;

        public int PercentMinFreeRam
        {
            get { return _percentMinFreeRam; }
            set
            {
                // Values outside 10 to 90 are dropped without error and the old value stays. For
                // example, setting 5 after 20 keeps 20.
                if ((10 <= value) && (value <= 90))
                {
                    _percentMinFreeRam = value;
                }
            }
        }
        public long ExtraRamDiskSpace { get; set; }
    }
}
