/*
 * Builds a list of installed games by reading registry entries and files through resolved registry
 * and file-system backends, one source at a time. DetectAllGames first resolves the backends. It
 * then gathers GOG games, publisher-filtered uninstall entries, Steam apps, Ubisoft entries,
 * Windows Store packages, Big Fish games and Steam non-store shortcuts, in that order, appending
 * each batch to the shared _allGames list. Several later sources check _allGames by name before
 * adding, so a game an earlier source found is not repeated; the Steam, Ubisoft and Store scans
 * add without that check. Most sources catch and log their own exceptions and return what they
 * gathered, so one failing source still leaves the others' results in the response.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using Dalrotia.GameBooster.Core.BackendInterfaces;
using Dalrotia.GameBooster.Core.Contracts;
using Dalrotia.GameBooster.Core.Service.Interface;
using Dalrotia.GameBooster.Core.Service.Library;
using Microsoft.Practices.Unity;
using Microsoft.Win32;


namespace Dalrotia.GameBooster.Core.Host.Services
{
    /// <summary>
    /// Keeps its backends and the last detection result in fields, so an instance carries state
    /// from one DetectAllGames call to the next.
    /// </summary>
    public class DetectGamesService : IDetectGamesService
    {
        /// <summary>
        /// Null until InitBackends resolves it from Container on the first DetectAllGames call; it
        /// is reused on later calls.
        /// </summary>
        private IRegistryBackend _registry = null;
        private IFileSystemBackend _fileSystem = null;
        /// <summary>
        /// Uninstall-entry names whose paths GetSpecialGamesData replaces; matching is exact and
        /// case-sensitive, so a DisplayName must equal one of these strings.
        /// </summary>
        private static List<String> _specialGames = new List<string> { "Minecraft", "League of Legends" };
        /// <summary>
        /// Control characters the shortcuts.vdf reader treats as markers: SOH (0x01) starts a
        /// field, NUL (0x00) ends a key or value string, and BS (0x08) closes an entry.
        /// </summary>
        private const char BS = '\x08';
        private const char NUL = '\x00';
        private const char SOH = '\x01';

        /// <summary>
        /// Gathers every source's results during DetectAllGames and also serves as the duplicate
        /// filter for later sources. It must be assigned before GetDectectedGames,
        /// GetAllBigFishGames or GetSteamLibraryGames run, because they call Exists on it.
        /// </summary>
        List<Game> _allGames = null;

        /// <summary>
        /// Gets or sets the container.
        /// </summary>
        [Dependency]
        public IUnityContainer Container { get; set; }

        /// <summary>
        /// Returns InitilizeFailed with no games when the backends cannot be resolved; otherwise it
        /// returns Success with the combined list.
        /// </summary>
        public GameListResponse DetectAllGames()
        {
            if (!InitBackends())
            {
                return new GameListResponse() { Response = EResponse.InitilizeFailed };
            }

            // FindGoGGame's own list becomes _allGames, so the AddRange calls below extend it in
            // place. The order matters because each duplicate-checking source only sees games from
            // the calls before it. For example, a Big Fish game named like a Store game is
            // dropped, but a Store game named like a Big Fish game is still added.
            _allGames = FindGoGGame();           
            _allGames.AddRange(GetDectectedGames());
            _allGames.AddRange(GetAllSteamGames());
            _allGames.AddRange(GetAllUbiGames());
            _allGames.AddRange(GetAllWinStoreGames());
            _allGames.AddRange(GetAllBigFishGames());
            _allGames.AddRange(GetSteamLibraryGames());
            CommonUtils.Log.Info(CommonUtils.LogModule.GbCore, string.Format("Found {0} games", _allGames.Count), displayOnlyInDebugMode: false);
            // The response holds the same list object as _allGames; a later DetectAllGames call
            // assigns a new list to _allGames rather than changing this one.
            return new GameListResponse() { Response = EResponse.Success, Games = _allGames };
        }

        /// <summary>
        /// Resolves each backend only while it is still null, so one resolved on an earlier call is
        /// kept. Any exception, including a null Container, is logged and reported as false.
        /// </summary>
        private bool InitBackends()
        {
            try
            {
                if (_registry == null)
                {
                    _registry = Container.Resolve<IRegistryBackend>();
                }
                if (_fileSystem == null)
                {
                    _fileSystem = Container.Resolve<IFileSystemBackend>();
                }
            }
            catch (Exception e)
            {
                CommonUtils.Log.Error(CommonUtils.LogModule.GbCore, "Could not resolve backends for DetectGamesService: " + e.Message);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Finds Store packages by scanning the package repository keys under HKEY_CLASSES_ROOT and
        /// turns each package's URL protocol into a launch string. No exception is caught here, so
        /// a backend failure propagates out of DetectAllGames.
        /// </summary>
        private List<Game> GetAllWinStoreGames()
        {
            List<Game> gameList = new List<Game>();
            string _regPath = @"HKEY_CLASSES_ROOT\Local Settings\Software\Microsoft\Windows\CurrentVersion\AppModel\Repository\Packages";
            if (!_registry.KeyExists("", _regPath, isUserSpecific: false))
            {
                return gameList;
            }

            foreach (var item in _registry.GetSubKeyNames("", _regPath, isUserSpecific: false))
            {
                string path = Path.Combine(_regPath, item);
                string urlAssocPath;
                Game game;
                // A package with an xgame.App subkey accepts its first non-null protocol; any
                // other package needs a protocol starting with xboxliveapp. The break after the
                // first match limits each package to at most one game.
                if (_registry.GetSubKeyNames("", path, isUserSpecific: false).Contains("xgame.App"))
                {
                    urlAssocPath = Path.Combine(path, @"xgame.App\Capabilities\URLAssociations");
                    foreach (var protocol in _registry.GetValueNames("", urlAssocPath, isUserSpecific: false))
                    {
                        if (protocol != null)
                        {
                            game = new Game
                            {
                                StartMode = Game.StartModes.WinStoreApp,
                                ExecutablePath = protocol + @"://"
                            };

                            List<string> mainKeyValues = _registry.GetValueNames("", path, isUserSpecific: false);
                            if (mainKeyValues.Contains("DisplayName"))
                            {
                                game.Name = _registry.GetValue(path, "DisplayName", "", isUserSpecific: false).ToString();
                                // A DisplayName starting with @ is an indirect resource reference.
                                // It is not resolved, so the name is left empty.
                                if (game.Name.StartsWith("@"))
                                {
                                    game.Name = "";
                                }
                            }
                            if (mainKeyValues.Contains("PackageRootFolder"))
                            {
                                game.FolderPath = _registry.GetValue(path, "PackageRootFolder", "", isUserSpecific: false).ToString();
                                // Icon and publisher come from the package's AppxManifest.xml, so
                                // they are only looked up once the root folder is known.
                                GetIconAndPublisherOfWinStoreApp(game);
                            }

                            gameList.Add(game);
                            break;
                        }
                    }
                }
                else
                {
                    urlAssocPath = Path.Combine(path, @"App\Capabilities\URLAssociations");
                    foreach (var protocol in _registry.GetValueNames("", urlAssocPath, isUserSpecific: false))
                    {
                        if (protocol != null && protocol.StartsWith("xboxliveapp"))
                        {
                            game = new Game
                            {
                                StartMode = Game.StartModes.WinStoreApp,
                                ExecutablePath = protocol + @"://"
                            };

                            List<string> mainKeyValues = _registry.GetValueNames("", path, isUserSpecific: false);
                            if (mainKeyValues.Contains("DisplayName"))
                            {
                                game.Name = _registry.GetValue(path, "DisplayName", "", isUserSpecific: false).ToString();
                                if (game.Name.StartsWith("@"))
                                {
                                    game.Name = "";
                                    CommonUtils.Log.Warning(CommonUtils.LogModule.GbCore, "Resource string in game name is not supported");
                                }
                            }
                            if (mainKeyValues.Contains("PackageRootFolder"))
                            {
                                game.FolderPath = _registry.GetValue(path, "PackageRootFolder", "", isUserSpecific: false).ToString();
                                GetIconAndPublisherOfWinStoreApp(game);
                            }

                            gameList.Add(game);
                            break;
                        }
                    }
                }

            }
            return gameList;
        }

        /// <summary>
        /// Reads the Big Fish game database under HKEY_LOCAL_MACHINE; an entry counts only if it
        /// has both Name and ExecutablePath values. Any exception ends the whole scan, and the
        /// games gathered before it are still returned.
        /// </summary>
        private List<Game> GetAllBigFishGames()
        {
            List<Game> _gameList = new List<Game>();
            bool _isUserSpecific = false;
            string _regGamePath = @"HKEY_LOCAL_MACHINE\SOFTWARE\Big Fish Games\Persistence\GameDB";

            try
            {
                foreach (string item in _registry.GetSubKeyNames("", _regGamePath, _isUserSpecific))
                {
                    string gamePath = Path.Combine(_regGamePath, item);
                    List<string> gameKeyValues = _registry.GetValueNames("", gamePath, _isUserSpecific);
                    if (gameKeyValues.Contains("Name") && gameKeyValues.Contains("ExecutablePath"))
                    {
                        Game game = new Game();
                        game.Publisher = "Big Fish Games";
                        game.StartMode = Game.StartModes.BigFishApp;
                        game.Name = _registry.GetValue(gamePath, "Name", "", _isUserSpecific).ToString();

                        var value = _registry.GetValue(gamePath, "ExecutablePath", "", _isUserSpecific).ToString();
                        // FolderPath is the executable path up to its last backslash, so
                        // C:\Games\Foo\Foo.exe gives C:\Games\Foo. A value with no backslash
                        // throws, and the outer catch ends the scan.
                        game.FolderPath = value.Remove(value.LastIndexOf('\\'));

                        // Use the only executable that is hidden in the game directory. Otherwise use the launcher in another directory
                        var executables = _fileSystem.GetFiles(game.FolderPath, "*.exe", SearchOption.TopDirectoryOnly)
                            .Where(f => f.Attributes.HasFlag(FileAttributes.Hidden));
                        // Exactly one hidden .exe is taken as both the game and its icon. Zero or
                        // several fall through to the launcher files checked next:
                        // GBLaunchGame.bfg first, then BFGameLauncher.exe.
                        if (executables.Count() == 1)
                        {
                            game.ExecutablePath = executables.First().FullName;
                            game.PathIcon = game.ExecutablePath;
                        }
                        else
                        {
                            if (_fileSystem.FileExists(Path.Combine(game.FolderPath, "GBLaunchGame.bfg")))
                            {
                                game.ExecutablePath = Path.Combine(game.FolderPath, "GBLaunchGame.bfg");
                            }
                            else if (_fileSystem.FileExists(Path.Combine(game.FolderPath, "BFGameLauncher.exe")))
                            {
                                game.ExecutablePath = Path.Combine(game.FolderPath, "BFGameLauncher.exe");
                            }
                            else
                            {
                                continue; // this is not an actual game. its probably a tool by Big Fish Games
                            }
                            // icon of game will be the one of launcher
                            var iconValue = _registry.GetValue(@"HKEY_CLASSES_ROOT\bfg_auto_file\DefaultIcon", "", null, false);
                            if (iconValue != null)
                            {
                                var _buffer = iconValue.ToString();
                                game.PathIcon = _buffer.TrimStart('\"').Remove(_buffer.LastIndexOf('e')); // 'e' is the last char of ".exe"
                            }

                        }
                        // Skips a name already found by an earlier source or earlier in this scan.
                        if (!_allGames.Exists((a) => a.Name == game.Name) && !_gameList.Exists((a) => a.Name == game.Name))
                        {
                            _gameList.Add(game);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                CommonUtils.Log.Error(CommonUtils.LogModule.GbCore, string.Format("Error detecting BigFishGames game: {0}", ex.Message));
            }
            return _gameList;
        }

        /// <summary>
        /// Reads the non-Steam shortcuts stored in each userdata\&lt;user&gt;\config\shortcuts.vdf
        /// under the Steam install path. A missing Steam path or userdata folder yields an empty
        /// list. A read error in one user's file is logged, and the next user folder is tried.
        /// </summary>
        private List<Game> GetSteamLibraryGames()
        {
            var games = new List<Game>();
            string steamPath = CommonUtils.SystemPaths.GetSteamPath(_registry); // qualified like this file's CommonUtils.Log
            if (steamPath == null)
            {
                return games;
            }                

            steamPath = Path.Combine(steamPath, "userdata");
            if (!_fileSystem.DirectoryExists(steamPath))
            {
                return games;
            }
            // here are different directories. go on with main directories ( aka user id)
            foreach (DirectoryInfo directory in _fileSystem.GetDirectories(steamPath))
            {
                // get the file wiith the shortcuts
                string shortcutsPath = Path.Combine(directory.FullName, "config", "shortcuts.vdf");
                if (_fileSystem.FileExists(shortcutsPath))
                {
                    try
                    {
                    // The file is parsed character by character. RemoveStart finds an entry's
                    // first SOH, four ReadString calls then take the name, executable, folder and
                    // icon values in that fixed order, and RemoveEnd skips past the entry's
                    // closing BS run.
                    using (StreamReader sr = _fileSystem.GenerateStreamReader(shortcutsPath))
                    {
                        // Read the array of games
                        bool anotherGame = false;
                        // The loop runs while RemoveEnd reports that the stream has not ended. A
                        // stream that ends inside RemoveStart returns at once with the games
                        // gathered so far, which also skips any remaining user folders.
                        while (!anotherGame)
                        {
                            // Read the file until start of a game entry
                            Game game = new Game();
                            // The name is read with noSOH because RemoveStart has already consumed
                            // that field's SOH.
                            if (RemoveStart(sr)) return games;
                            // Read the game name
                            game.Name = ReadString(sr, noSOH: true);
                            // Read the executable path
                            game.ExecutablePath = ReadString(sr).Replace("\"", "").TrimEnd(new char[] { '\\' });
                            // Read the entry path
                            game.FolderPath = ReadString(sr).Replace("\"", "").TrimEnd(new char[] { '\\' });
                            // Read the icon path
                            string path = ReadString(sr);
                            // Remove the tags and find if there are more games to read
                            anotherGame = RemoveEnd(sr);
                            // Check if the path is an actual file and is not an .tga
                            if (!string.IsNullOrWhiteSpace(path) && _fileSystem.FileExists(path) && (Path.GetExtension(path) != ".tga"))
                            {
                                game.PathIcon = path;
                            }
                            else // Otherwise use executable as icon
                            {
                                game.PathIcon = game.ExecutablePath;
                            }
                            // If the game is already in the detected games list it will not be added
                            if (!_allGames.Exists(a => a.Name == game.Name))
                            {
                                game.StartMode = Game.StartModes.Executable;
                                games.Add(game);
                            }
                        }
                    }
                    }
                    catch (Exception ex)
                    {
                        CommonUtils.Log.Error(CommonUtils.LogModule.GbCore, string.Format("Error reading Steam shortcuts file {0}: {1}", shortcutsPath, ex.Message));
                    }
                }
            }
            return games;
        }

        /// <summary>
        /// Consumes characters up to and including the next SOH. Returns true if the stream ends
        /// first, and false once an SOH is found.
        /// </summary>
        private bool RemoveStart(StreamReader sr)
        {
            int value;
            do
            {
                value = sr.Read();
                if (value == -1)
                {
                    return true; // end of stream
                }
            } while (Convert.ToChar(value) != SOH);
            return false;
        }

        /// <summary>
        /// Consumes characters up to and including the next BS, then any BS characters right after
        /// it, using Peek so the first non-BS character stays unread. Returns true whenever the
        /// stream ends, which tells the caller no further entry follows. For example, with BS BS
        /// NUL it consumes both BS, leaves NUL and returns false.
        /// </summary>
        private bool RemoveEnd(StreamReader sr)
        {
            int value;
            do
            {
                value = sr.Read();
                if (value == -1)
                {
                    return true; // end of stream
                }
            } while (Convert.ToChar(value) != BS);
            // There can be rows of BS
            while (true)
            {
                int value2 = sr.Peek();
                if (value2 == -1)
                {
                    return true; // end of stream
                }
                if (Convert.ToChar(value2) != Convert.ToChar(BS))
                {
                    break;
                }
                sr.Read();
            }
            return false;
        }

        // Reads a string. noSOH is a flag, use only for the first game name entry
        private string ReadString(StreamReader sr, bool noSOH = false)
        {
            // First read the start of the entry (SOH). Not used in the case of the first enty
            if (!noSOH)
            {
                // Skips the field's SOH, then the key text up to its NUL, so the value starts
                // right after that NUL.
                while (Convert.ToChar(sr.Read()) != SOH) { }
            }
            // Then read until start of string (NUL)
            while (Convert.ToChar(sr.Read()) != NUL) { }
            // Builds the value one character at a time until a NUL arrives, then drops that NUL.
            // For SOH, exe, NUL, "C:\Foo.exe", NUL, it returns "C:\Foo.exe" with its quotes, and
            // the caller strips those. At end of stream Convert.ToChar(-1) throws, and
            // GetSteamLibraryGames logs that for the file.
            string value = "";
            bool read = true;
            while (read)
            {
                value += Convert.ToChar(sr.Read()).ToString();
                // Read until end of string. NUL encountered
                if (value.EndsWith(NUL.ToString()))
                {
                    read = false;
                    value = value.Remove(value.Length - 1); // remove the trailing NUL
                }
            }
            return value;
        }

        /// <summary>
        /// Fills Publisher and PathIcon of a Store game from the AppxManifest.xml in its package
        /// folder. It returns without changes when the folder or manifest is missing. Publisher is
        /// set before the icon lookup, so a failure while listing icons still leaves the publisher.
        /// </summary>
        private void GetIconAndPublisherOfWinStoreApp(Game game)
        {
            if (game.FolderPath == null)
            {
                return;
            }
            string appManifestPath = Path.Combine(game.FolderPath, "AppxManifest.xml");
            if (!_fileSystem.FileExists(appManifestPath))
            {
                return;
            }

            // Read and parse errors are caught below and logged; the method then returns
            // without icon or publisher.
            XDocument appManifest;

            string iconPath;
            try
            {
                appManifest = XDocument.Parse(_fileSystem.ReadAllText(appManifestPath));
                // Properties/Logo and Properties/PublisherDisplayName are read in the Windows 10
                // foundation manifest namespace. A manifest lacking either element makes .Value
                // run on null and lands in the catch.
                iconPath = appManifest.Root.Element(XName.Get("Properties", "http://schemas.microsoft.com/appx/manifest/foundation/windows10"))
                                       .Element(XName.Get("Logo", "http://schemas.microsoft.com/appx/manifest/foundation/windows10")).Value;
                game.Publisher = appManifest.Root.Element(XName.Get("Properties", "http://schemas.microsoft.com/appx/manifest/foundation/windows10"))
                                             .Element(XName.Get("PublisherDisplayName", "http://schemas.microsoft.com/appx/manifest/foundation/windows10")).Value;
            }
            catch (Exception ex)
            {
                CommonUtils.Log.Error(CommonUtils.LogModule.GbCore, string.Format("Could not parse app manifest of {0}: {1}", game.Name, ex.Message));
                return;
            }
            string pathIcon = null;

            // try to find an icon with the highest resolution. The resolution is the "scale-***" part of the filename
            List<FileInfo> iconFiles;
            try
            {
                // The Logo value names a base file such as Assets\Logo.png while the package holds
                // scaled variants, so the search looks in Assets for Logo*.png to collect them
                // all.
                iconFiles = _fileSystem.GetFiles(
                                                        Path.Combine(game.FolderPath, Path.GetDirectoryName(iconPath)), 
                                                        Path.GetFileNameWithoutExtension(iconPath) + "*" + Path.GetExtension(iconPath),
                                                        SearchOption.TopDirectoryOnly);
            }
            catch (Exception ex)
            {
                CommonUtils.Log.Error(CommonUtils.LogModule.GbCore, string.Format("Could not read icon files of {0}: {1}", game.Name, ex.Message));
                return;
            }

            if (iconFiles.Count() == 1)
            {
                pathIcon = iconFiles[0].FullName;
            }
            else
            {
                // With several candidates, the first file is the starting choice. It is replaced
                // only by a later file whose name also contains scale and has a larger trailing
                // number. For example, Logo.scale-100 followed by Logo.scale-200 ends on
                // scale-200. A name without trailing digits fails TryParse, so that comparison
                // changes nothing.
                foreach (FileInfo file in iconFiles)
                {
                    if (pathIcon == null)
                    {
                        pathIcon = file.FullName;
                        continue;
                    }

                    string oldIconSize = Path.GetFileNameWithoutExtension(pathIcon);
                    string currentIconSize = Path.GetFileNameWithoutExtension(file.FullName);

                    if (oldIconSize.Contains("scale") && currentIconSize.Contains("scale"))
                    {
                        int oldResVal;
                        int currResVal;
                        if (int.TryParse(Regex.Match(oldIconSize, @"\d+$").Value, out oldResVal)
                            && int.TryParse(Regex.Match(currentIconSize, @"\d+$").Value, out currResVal)
                            && currResVal > oldResVal)
                        {
                            pathIcon = file.FullName;
                        }
                    }
                }
            }

            // The chosen path is assigned only if the file exists; otherwise PathIcon keeps its
            // previous value.
            if (_fileSystem.FileExists(pathIcon))
            {
                game.PathIcon = pathIcon;
            }
        }

        /// <summary>
        /// Takes uninstall entries under HKEY_LOCAL_MACHINE that have DisplayName, Publisher and
        /// InstallLocation values and whose publisher is in the KnownPublishers list. An error in
        /// one entry is logged and the scan moves on. An error outside that, such as while loading
        /// the publisher list or listing subkeys, ends the scan with what was gathered.
        /// </summary>
        private List<Game> GetDectectedGames()
        {
            List<Game> _gameList = new List<Game>();
            bool _isUserSpecific = false;
            string _regPath_Uninstall = @"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall";

            try
            {
                List<string> publisherBackendList = KnownPublishers.GetCompanies(_fileSystem);
                foreach (string item in _registry.GetSubKeyNames("", _regPath_Uninstall, _isUserSpecific))
                {
                    string _path_Uninstall = Path.Combine(_regPath_Uninstall, item);
                    List<string> mainKeyValues = _registry.GetValueNames("", _path_Uninstall, _isUserSpecific);
                    if (mainKeyValues.Contains("DisplayName") && mainKeyValues.Contains("Publisher") && mainKeyValues.Contains("InstallLocation"))
                    {
                        try
                        {
                            String displayName = _registry.GetValue(_path_Uninstall, "DisplayName", "", _isUserSpecific).ToString();
                            String publisher = _registry.GetValue(_path_Uninstall, "Publisher", "", _isUserSpecific).ToString();
                            // Launchers and DLC are excluded by substrings of the display name.
                            // Ubisoft is excluded by publisher, compared case-insensitively
                            // through ToUpper, because GetAllUbiGames picks those titles up
                            // separately.
                            if (publisherBackendList.Contains(publisher)
                            && !displayName.Contains("Steam")
                            && !displayName.Contains("DLC")
                            && !displayName.Contains("Battle.net")
                            && !displayName.Contains("Blizzard App")
                            && !displayName.Contains("Uplay")
                            && !displayName.Contains("GOG Galaxy")
                            && _registry.GetValue(_path_Uninstall, "Publisher", "", _isUserSpecific).ToString().ToUpper() != "Ubisoft".ToUpper())
                            {

                                Game game = new Game();
                                game.Name = displayName;

                                string value = _registry.GetValue(_path_Uninstall, "InstallLocation", "", _isUserSpecific).ToString();
                                // Trailing backslashes are removed one at a time, so
                                // C:\Games\Foo\\ becomes C:\Games\Foo.
                                while (value.EndsWith("\\"))
                                {
                                    value = value.Remove(value.Length - 1); // remove the trailing \
                                }
                                game.FolderPath = value;

                                // take icon with higher priority, if it exists. This is different from what Steam is using!
                                if (game.PathIcon.Contains("pack:"))
                                {
                                    // When the entry has a DisplayIcon, that path without quotes
                                    // becomes the icon, and an empty ExecutablePath falls back to
                                    // the install folder.
                                    if (mainKeyValues.Contains("DisplayIcon"))
                                    {
                                        String path = _registry.GetValue(_path_Uninstall, "DisplayIcon", "", _isUserSpecific).ToString();
                                        path = path.Replace("\"", "");
                                        game.PathIcon = path;
                                    }
                                    if (game.ExecutablePath == "")
                                    {
                                        game.ExecutablePath = value;
                                    }
                                }
                                // next higher priority: The whole icon path is the executable
                                if (game.PathIcon.Contains(".exe"))
                                {
                                    // For example, a DisplayIcon of C:\Games\Foo\Foo.exe becomes
                                    // both the icon and the launch target.
                                    game.ExecutablePath = game.PathIcon;
                                }

                                game.Publisher = _registry.GetValue(_path_Uninstall, "Publisher", "", _isUserSpecific).ToString();
                                // The launch mode follows case-sensitive substrings of the
                                // publisher: Blizzard or Battlenet first, then Electronic Arts or
                                // EA, otherwise a plain executable. Any publisher containing the
                                // capital letters EA therefore maps to the EA app.
                                if (game.Publisher.Contains("Blizzard") || game.Publisher.Contains("Battlenet"))
                                {
                                    game.StartMode = Game.StartModes.BlizzardApp;
                                }
                                else if (game.Publisher.Contains("Electronic Arts") || game.Publisher.Contains("EA"))
                                {
                                    game.StartMode = Game.StartModes.EAApp;
                                }
                                else
                                {
                                    game.StartMode = Game.StartModes.Executable;
                                }

                                // special check for games
                                if (_specialGames.Contains(game.Name))
                                {
                                    // Special titles take their paths from their own registry
                                    // keys. An exception there is logged by the per-entry catch,
                                    // and the entry is dropped.
                                    game = GetSpecialGamesData(game);
                                }

                                // Adds the game only if no earlier source and no earlier entry in
                                // this scan has the same name.
                                if (!_allGames.Exists((a) => a.Name == game.Name) && !_gameList.Exists((a) => a.Name == game.Name))
                                {
                                    _gameList.Add(game);
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            CommonUtils.Log.Error(CommonUtils.LogModule.GbCore, string.Format("Error detecting game from Uninstall entries, continuing with next entry: {0}", ex.Message));
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                CommonUtils.Log.Error(CommonUtils.LogModule.GbCore, string.Format("Error detecting games from Uninstall entries: {0}", ex.Message));
                return _gameList;
            }
            return _gameList;
        }
        /// <summary>
        /// Overrides paths for titles in _specialGames. A missing registry value leaves the game as
        /// it came in, and names the switch does not handle return unchanged.
        /// </summary>
        private Game GetSpecialGamesData(Game game)
        {
            bool _isUserSpecific = false;
            string path = string.Empty;

            switch (game.Name)
            {
                case "Minecraft":

                    // Convert.ToString turns a null value into an empty string, so the whitespace
                    // check covers both a missing and a blank value.
                    path = Convert.ToString(_registry.GetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\Mojang\Minecraft", "InstallDirNew", null, _isUserSpecific));
                    if (string.IsNullOrWhiteSpace(path))
                    {
                        break;
                    }
                    game.ExecutablePath = Path.Combine(path, "MinecraftLauncher.exe");
                    game.FolderPath = path;
                    game.PathIcon = game.ExecutablePath;
                    break;

                case "League of Legends":

                    path = Convert.ToString(_registry.GetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\Riot Games\League of Legends", "Path", null, _isUserSpecific));
                    if (!string.IsNullOrWhiteSpace(path))
                    {                        
                        path = Path.Combine(path, @"RADS\projects\lol_patcher\releases\");
                        // Each release directory is a candidate: a single one is used, otherwise
                        // the last one GetDirectories returns, and an empty list makes Last()
                        // throw. Because FullName is rooted, Path.Combine drops the releases path,
                        // giving <release FullName>\deploy\LOLPatcher.exe.
                        List<DirectoryInfo> result = _fileSystem.GetDirectories(path);

                        if (result.Count() == 1)
                        {
                            game.ExecutablePath = Path.Combine(path, result[0].FullName, @"deploy\LOLPatcher.exe");
                        }
                        else
                        {
                            game.ExecutablePath = Path.Combine(path, result.Last().FullName, @"deploy\LOLPatcher.exe");
                        }
                    }
                    break;
            }
            return game;
        }

        /// <summary>
        /// Reads GOG entries under HKEY_LOCAL_MACHINE\SOFTWARE\GOG.com\Games; only subkeys with a
        /// GAMENAME value count. Its list becomes _allGames in DetectAllGames, so no cross-source
        /// check applies here. Any exception, such as a gameID that is not a number, ends the scan
        /// with the games gathered so far.
        /// </summary>
        private List<Game> FindGoGGame()
        {
            List<Game> _gameList = new List<Game>();
            bool _isUserSpecific = false;
            string _regGamePath = @"HKEY_LOCAL_MACHINE\SOFTWARE\GOG.com\Games";

            Game game;

            try
            {
                if (!_registry.KeyExists("", _regGamePath, _isUserSpecific))
                {
                    return _gameList;
                }

                foreach (string item in _registry.GetSubKeyNames("", _regGamePath, _isUserSpecific))
                {
                    string _gameSubKeyPath = Path.Combine(_regGamePath, item);
                    List<string> _gameMainKeyValues = _registry.GetValueNames("", _gameSubKeyPath, _isUserSpecific);
                    if (_gameMainKeyValues.Contains("GAMENAME"))
                    {
                        game = new Game();
                        game.Name = _registry.GetValue(_gameSubKeyPath, "GAMENAME", "", _isUserSpecific).ToString();
                        // The launch target is the start-menu shortcut, so STARTMENULINK
                        // C:\Links\Foo gives C:\Links\Foo.lnk.
                        game.ExecutablePath = _registry.GetValue(_gameSubKeyPath, "STARTMENULINK", "", _isUserSpecific).ToString() + ".lnk";
                        game.PathSaveGames = _registry.GetValue(_gameSubKeyPath, "SAVEGAMEFOLDER", "", _isUserSpecific).ToString();
                        game.LauncherId = Convert.ToInt64(_registry.GetValue(_gameSubKeyPath, "gameID", "", _isUserSpecific).ToString());
                        game.FolderPath = _registry.GetValue(_gameSubKeyPath, "PATH", "", _isUserSpecific).ToString();
                        game.StartMode = Game.StartModes.Executable;

                        List<FileInfo> icons = _fileSystem.GetFiles(game.FolderPath, "*.ico", SearchOption.TopDirectoryOnly);
                        // The icon is the first .ico in the game folder whose name ends with the
                        // game id; for id 12345, a file ending in 12345.ico matches. Without a
                        // match, PathIcon keeps its default.
                        foreach (FileInfo item1 in icons)
                        {
                            if (item1.Name.EndsWith(game.LauncherId + ".ico"))
                            {
                                game.PathIcon = item1.FullName;
                                break;
                            }
                        }

                        // Drops a repeated name within the GOG results only.
                        if (!_gameList.Exists(gogGame => gogGame.Name == game.Name))
                        {
                            _gameList.Add(game);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                CommonUtils.Log.Error(CommonUtils.LogModule.GbCore, string.Format("Error detecting GOG games: {0}", ex.Message));
            }
            return _gameList;
        }

        /// <summary>
        /// Collects Steam store games from uninstall subkeys named Steam App &lt;id&gt;. Unlike the
        /// other two uninstall scans, it passes Environment.Is64BitOperatingSystem as the backend's
        /// user-specific flag. It does not check _allGames, so a Steam game sharing a name with an
        /// earlier find is still added.
        /// </summary>
        private List<Game> GetAllSteamGames()
        {
            List<Game> _gameList = new List<Game>();
            bool _isUserSpecific = Environment.Is64BitOperatingSystem;

            try
            {
                string _regPath_Uninstall = @"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall";
                foreach (var item in _registry.GetSubKeyNames("", _regPath_Uninstall, _isUserSpecific))
                {
                    string _subKeyPath = Path.Combine(_regPath_Uninstall, item);
                    if (item.StartsWith("Steam App"))
                    {
                        Game game = new Game();
                        game.Name = _registry.GetValue(_subKeyPath, "DisplayName", "", _isUserSpecific).ToString();
                        game.PathIcon = _registry.GetValue(_subKeyPath, "DisplayIcon", "", _isUserSpecific).ToString();
                        game.Publisher = _registry.GetValue(_subKeyPath, "Publisher", "", _isUserSpecific).ToString();
                        game.FolderPath = _registry.GetValue(_subKeyPath, "InstallLocation", "", _isUserSpecific).ToString();
                        // The id is the key name minus its prefix, so Steam App 440 gives 440. A
                        // non-numeric remainder throws and ends the scan through the catch.
                        game.LauncherId = Convert.ToInt64(item.Replace("Steam App", "").Trim());
                        game.GameSize = 0;
                        game.StartMode = Game.StartModes.Steam;

                        _gameList.Add(game);
                    }
                }
            }
            catch (Exception ex)
            {
                CommonUtils.Log.Error(CommonUtils.LogModule.GbCore, string.Format("Error detecting STEAM games: {0}", ex.Message));
            }
            return _gameList;
        }

        /// <summary>
        /// Selects uninstall entries that have DisplayName, Publisher, DisplayIcon and
        /// InstallLocation values and whose Publisher equals Ubisoft, ignoring case. The Uplay
        /// launcher's own key is excluded.
        /// </summary>
        private List<Game> GetAllUbiGames()
        {
            List<Game> _gameList = new List<Game>();
            bool _isUserSpecific = false;
            string _regPath_Uninstall = @"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall";

            try
            {
                foreach (string item in _registry.GetSubKeyNames("", _regPath_Uninstall, _isUserSpecific))
                {
                    string _path_Uninstall = Path.Combine(_regPath_Uninstall, item);
                    List<string> _mainKeyValues = _registry.GetValueNames("", _path_Uninstall, _isUserSpecific);
                    if (_mainKeyValues.Contains("DisplayName")
                        && _mainKeyValues.Contains("Publisher")
                        && _mainKeyValues.Contains("DisplayIcon")
                        && _mainKeyValues.Contains("InstallLocation")
                        && _registry.GetValue(_path_Uninstall, "Publisher", "", _isUserSpecific).ToString().ToUpper() == "Ubisoft".ToUpper()
                        && _path_Uninstall != _regPath_Uninstall + @"\Uplay")
                    {
                        Game game = new Game
                        {
                            PathIcon = _registry.GetValue(_path_Uninstall, "DisplayIcon", "", _isUserSpecific).ToString(),
                            Name = _registry.GetValue(_path_Uninstall, "DisplayName", "", _isUserSpecific).ToString(),
                            FolderPath = _registry.GetValue(_path_Uninstall, "InstallLocation", "", _isUserSpecific).ToString(),
                            Publisher = "Ubisoft", //doesn't need to be ".GetValue" because is always the same if its is an Ubi app...
                            StartMode = Game.StartModes.UplayApp
                        };

                        try
                        {
                            // The launcher id is the last space-separated token of the subkey
                            // name, so ...\Uninstall\Uplay Install 123 gives 123. On success the
                            // game is added as a Uplay app and the loop moves on. If the token is
                            // not a number, the exception is swallowed and the executable fallback
                            // below runs.
                            game.LauncherId = Convert.ToInt32(_path_Uninstall.Split('\\')[_path_Uninstall.Split('\\').Count() - 1].Split(' ')[_path_Uninstall.Split('\\')[_path_Uninstall.Split('\\').Count() - 1].Split(' ').Count() - 1]);
                            _gameList.Add(game);
                            continue;
                        }
                        catch (Exception)
                        {
                        }


                        //catch games that could not parse out the id from path
                        if (game.LauncherId == 0 || game.LauncherId == null)
                        {
                            // An entry without an id is kept only when DisplayIcon points at an
                            // .exe. That path then becomes the launch target, with plain
                            // executable start.
                            if (game.PathIcon.Contains(".exe"))
                            {
                                game.ExecutablePath = game.PathIcon;
                                game.StartMode = Game.StartModes.Executable;
                                _gameList.Add(game);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                CommonUtils.Log.Error(CommonUtils.LogModule.GbCore, string.Format("Error detecting UBI games: {0}", ex.Message));
            }
            return _gameList;
        }
    }
}
