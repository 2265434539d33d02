/*
 * Backs the settings page for one game: it copies a Game into bindable properties, works out
 * whether a RAM disk can be made for it, and writes edited values back through the game service.
 * CurrentGame must be set before OnShowView runs; OnShowView refreshes the title and cache flags,
 * loads the RAM disk values, clears the cached license answers and starts the RAM disk check.
 * License answers are fetched lazily by IsFeaturedEnabled and kept per feature, and the RAM disk
 * setters and actions consult them, which may send an upgrade message. OnHideView saves through
 * SaveCommand when it can execute, so leaving the page keeps the edits.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Input;
using Dalrotia.GameBooster.Core.CommonUtils;
using Dalrotia.GameBooster.Core.Contracts;
using Dalrotia.GameBooster.Infrastructure.Presentation;
using Dalrotia.GameBooster.UI.Common;
using Dalrotia.GameBooster.UI.Resources.Text;
using Dalrotia.GameBooster.UI.Styles;
using Microsoft.Practices.Unity;
using GameBoosterViewModel = Dalrotia.GameBooster.UI.ViewModels.GameBoosterViewModel;
using PanelAnimationInfo = Dalrotia.GameBooster.Infractructure.Presentation.ViewModel.PanelAnimationInfo;

namespace Dalrotia.GameBooster.UI.ViewModels
{
    public class GameListSettingsViewModel : ViewModel, IViewModelEvents
    {
        /// <summary>
        /// Unity fills [Dependency] properties by property injection when the view model is
        /// resolved through the container; the dialog and game service setters are public but their
        /// getters are private.
        /// </summary>
        [Dependency]
        public IOpenFileDialog OpenFileDialog { private get; set; }

        [Dependency]
        public IFolderBrowserDialog FolderBrowserDialog { private get; set; }

        [Dependency]
        public IGameService GameService { private get; set; }

        [Dependency]
        public IRamDiskService RamDiskService { get; set; }

        [Dependency]
        public IBoostStateService BoostStateService { get; set; }

        [Dependency]
        public ILicenseServiceHost LicenseService { get; set; }

        public object Texts
        {
            // Resolved from the container on every read, giving bindings the localized text
            // object.
            get { return Container.Resolve<Localization>(); }
        }

        public string PageTitle { get; set; }

        public string GameName { get; set; }

        public Boolean? UseRamDisk
        {
            get { return _useRamDisk; }
            set
            {
                // Without a RAM disk license the requested value is ignored: the flag is forced to
                // false, advanced settings are turned off, CanCreateRamDisk is set true and the
                // upgrade prompt is sent; the early return skips the background check.
                if (!RamDiskFeatureEnabled)
                {
                    _useRamDisk = false;
                    Update("UseRamDisk");
                    AdvancedSettingsEnabled = false;
                    CanCreateRamDisk = true;
                    ProBadgeCommand.Execute(null);
                    return;
                }

                // Null is kept as a third, undecided state and leaves AdvancedSettingsEnabled
                // unchanged; UpdateCanCreateRamDisk treats null like true and starts the check.
                if (value == null)
                {
                    _useRamDisk = null;
                }
                else
                {
                    _useRamDisk = (bool) value;
                    AdvancedSettingsEnabled = (bool) value;
                }

                Update("UseRamDisk");
                UpdateCanCreateRamDisk();
            }
        }

        public bool AdvancedSettingsEnabled
        {
            get { return _advancedSettingsEnabled; }
            set
            {
                _advancedSettingsEnabled = value;
                Update("AdvancedSettingsEnabled");
            }
        }

        public bool CanCreateRamDisk
        {
            get { return _canCreateRamDisk; }
            set
            {
                _canCreateRamDisk = value;
                Update("CanCreateRamDisk");
            }
        }

        public string CanCreateRamDiskWarningText { get; set; }

        public string PreviousPage { get; set; }

        public ICommand BackCommand
        {
            get
            {
                return GetCommand("BackCommand", () =>
                {
                    // Does nothing unless the main view model is registered under that name and is
                    // a GameBoosterViewModel; otherwise it switches the main view back to "Games"
                    // with a leftward fade.
                    if (!Container.IsRegistered<object>("GameBoosterViewModel"))
                    {
                        return;
                    }
                    var vm = Container.Resolve<object>("GameBoosterViewModel") as GameBoosterViewModel;
                    if (vm == null)
                    {
                        return;
                    }
                    vm.SetContentView("Games", PanelAnimationInfo.Animation.Fade, PanelAnimationInfo.Direction.Left, 0.5, 0d, 0.5);
                }
                    );
            }
        }

        public ICommand SaveCommand
        {
            get { return GetCommand("SaveCommand", SaveGame); }
        }

        public ICommand DeleteImageFileCommand
        {
            get { return GetCommand("DeleteImageFileCommand", DeleteRamImageFile); }
        }

        public ICommand ProBadgeCommand
        {
            get
            {
                // Sends the same upgrade message, with the GameSettings origin, that
                // IsFeaturedEnabled sends on a denied feature.
                return GetCommand("ProBadgeCommand", () => Messenger.Default.Send(new ShowUpgradeNowMessage
                {
                    Origin = ShowUpgradeNowMessageOrigin.GameSettings
                }));
            }
        }

        public Game CurrentGame
        {
            get { return _currentGame; }
            set
            {
                // A null game is ignored, so the previous game stays loaded.
                if (value == null)
                {
                    return;
                }

                _currentGame = value;
                GameName = value.DisplayName;
                // Written to the field, not the setter, so loading a game neither prompts for an
                // upgrade nor starts the RAM disk check; an unlicensed user always sees false.
                _useRamDisk = IsFeaturedEnabled(LicenseFeature.RamDisk, false) && value.UseRamDisk;
                LastPlayed = AdjustDateTimeToUserFormat(value.LastPlayed);
                Update("UseRamDisk");
                Update("CacheSize");
            }
        }

        public string LastPlayed
        {
            // Both sides are formatted the same way, so a LastPlayed equal to default(DateTime)
            // shows the "never played" text instead of a date.
            get { return _lastPlayed == _defaultDateTimeInUserFormat ? Localization.GameSetLastPlayedNever : _lastPlayed; }
            set
            {
                _lastPlayed = value;
                Update("LastPlayed");
            }
        }

        public string CacheSize
        {
            get
            {
                // Reads the image file's length from PathRamDisk only when the game reports a RAM
                // disk; a missing cache or a zero-length file yields an empty string.
                if (CacheExists)
                {
                    var size = new FileInfo(CurrentGame.PathRamDisk).Length;
                    if (size > 0)
                    {
                        var converter = new FileSizeConverter();
                        return String.Format(Localization.GameSetImageSize,
                            converter.Convert(size, null, null, System.Globalization.CultureInfo.InvariantCulture));
                    }
                }

                return String.Empty;
            }
        }

        public bool CacheExists
        {
            get { return CurrentGame.RamDiskAvailable; }
        }

        public int PercentMinFreeRam
        {
            get { return _percentMinFreeRam; }
            set
            {
                // An unchanged value returns early, so re-binding the same number does not rerun
                // the RAM disk check.
                if (_percentMinFreeRam == value)
                {
                    return;
                }
                // Without a license the field keeps its old value and IsFeaturedEnabled sends the
                // upgrade prompt; the notifications still fire so the bound control snaps back to
                // the stored value.
                if (IsFeaturedEnabled(LicenseFeature.RamDisk))
                {
                    _percentMinFreeRam = value;
                }

                Update("PercentMinFreeRam");
                Update("MaxAvailableRamDiskExtraSpaceInMB");
                UpdateCanCreateRamDisk();
            }
        }

        public long RamDiskExtraSpaceInMB
        {
            get { return _ramDiskExtraSpaceInMb; }
            set
            {
                if (_ramDiskExtraSpaceInMb == value)
                {
                    return;
                }

                if (IsFeaturedEnabled(LicenseFeature.RamDisk))
                {
                    _ramDiskExtraSpaceInMb = value;
                }

                Update("RamDiskExtraSpaceInMB");
                UpdateCanCreateRamDisk();
                // Any change to the extra space discards the existing image through
                // DeleteRamImageFile, which runs its own license and running-game checks.
                DeleteRamImageFile();
            }
        }

        public long MaxAvailableRamDiskExtraSpaceInMB
        {
            get { return _maxAvailableRamDiskExtraSpaceInMb; }
            set
            {
                _maxAvailableRamDiskExtraSpaceInMb = value;
                Update("MaxAvailableRamDiskExtraSpaceInMB");
            }
        }

        public bool IsExpanded
        {
            get { return _isExpanded; }
            set
            {
                _isExpanded = value;
                Update("IsExpanded");
            }
        }

        public bool RamDiskFeatureEnabled
        {
            // Passes showUpgradeNow false so that bindings reading this property never trigger the
            // upgrade prompt.
            get { return IsFeaturedEnabled(LicenseFeature.RamDisk, false); }
        }

        /// <summary>
        /// Per-feature cache of license answers, filled on first lookup and cleared by OnShowView
        /// so each showing of the page asks the license service again.
        /// </summary>
        private readonly IDictionary<LicenseFeature, LicenseFeatureAvailable> _licensedFeatures = new Dictionary<LicenseFeature, LicenseFeatureAvailable>();
        private Boolean? _useRamDisk;
        private bool _advancedSettingsEnabled;
        private bool _canCreateRamDisk;
        private Game _currentGame;
        private string _lastPlayed;
        /// <summary>
        /// Computed once at construction, with the culture in effect at that time.
        /// </summary>
        private readonly string _defaultDateTimeInUserFormat = AdjustDateTimeToUserFormat(new DateTime());
        private int _percentMinFreeRam;
        private long _ramDiskExtraSpaceInMb;
        /// <summary>
        /// Default upper limit of 1024 MB until the background check supplies the real maximum.
        /// </summary>
        private long _maxAvailableRamDiskExtraSpaceInMb = 1024;
        private bool _isExpanded;

        private void SaveGame()
        {
            // Converts megabytes to bytes, e.g. 512 MB becomes 536,870,912; an unlicensed user or
            // an undecided (null) UseRamDisk saves false.
            CurrentGame.ExtraRamDiskSpace = RamDiskExtraSpaceInMB*1024*1024;
            CurrentGame.PercentMinFreeRam = PercentMinFreeRam;
            CurrentGame.UseRamDisk = IsFeaturedEnabled(LicenseFeature.RamDisk, false) && UseRamDisk.HasValue
                ? (bool) UseRamDisk
                : false;
            var newDisplayName = GameName;
            // Strips every character that is invalid in a file name or a path, one Replace call
            // per character.
            newDisplayName =
                (new String(Path.GetInvalidFileNameChars()) + new String(Path.GetInvalidPathChars()))
                    .Aggregate(newDisplayName, (current, c) => current.Replace(c.ToString(), ""));

            // Names longer than 35 characters are cut to their first 33 and passed through the
            // ShortenedText format, e.g. a 40-character name keeps characters 0 to 32.
            if (newDisplayName.Length > 35)
            {
                newDisplayName = String.Format(Localization.ShortenedText, newDisplayName.Substring(0, 33));
            }

            if (CurrentGame.DisplayName != newDisplayName)
            {
                CurrentGame.DisplayName = newDisplayName;
            }

            GameService.SaveGame(CurrentGame);
        }

        private static string AdjustDateTimeToUserFormat(DateTime time)
        {
            // Takes the short date and short time patterns from the CurrentCulture of a new,
            // never-started thread and formats the value as date, a space, then time.
            var thread = new Thread(() => { });
            string format = thread.CurrentCulture.DateTimeFormat.ShortDatePattern;
            string formatTime = thread.CurrentCulture.DateTimeFormat.ShortTimePattern;
            return time.ToString(format + " " + formatTime);
        }

        private void DeleteRamImageFile()
        {
            if (!IsFeaturedEnabled(LicenseFeature.RamDisk))
            {
                return;
            }

            // Nothing to delete when no game is loaded, the game has no image, or the game is
            // running.
            if (CurrentGame == null || !CurrentGame.RamDiskAvailable || CurrentGame.IsRunning)
            {
                return;
            }

            var response = BoostStateService.GetBoostState();
            // A game that is not the boosted one only needs its image file deleted, after which
            // the cache properties are refreshed.
            if (response.BoostedGame != CurrentGame)
            {
                RamDiskService.DeleteImageFile(new RamDiskArgs.SelectedGameArgs
                {
                    Game = CurrentGame
                });
                Update("CacheSize");
                Update("CacheExists");
            }
            else if (response.BoostState == BoostState.Boosted)
            {
                // For the game being boosted, the RAM disk itself is removed, with changes written
                // back to the original folder rather than the image; the game's path and flag are
                // cleared only if removal succeeds. A boosted game in any other state is left
                // alone.
                var removeResponse = RamDiskService.RemoveRamDisk(new RamDiskArgs.RemoveRamDiskArgs
                {
                    DeleteImageFile = true,
                    Game = CurrentGame,
                    SaveChangesToImage = false,
                    SaveChangesToOriginalFolder = true
                });
                if (removeResponse.Response == EResponse.Success)
                {
                    CurrentGame.PathRamDisk = String.Empty;
                    CurrentGame.RamDiskAvailable = false;
                    Update("CacheSize");
                }
            }
        }

        private void InitRamDiskValues()
        {
            // Bytes are turned into whole megabytes by integer division, e.g. 1,610,612,736
            // becomes 1536; a nonzero value below 1 MB also becomes 0. Fields are set directly so
            // the setters do not delete the image or start a check.
            if (CurrentGame.ExtraRamDiskSpace == 0)
            {
                _ramDiskExtraSpaceInMb = 0;
            }
            else
            {
                _ramDiskExtraSpaceInMb = CurrentGame.ExtraRamDiskSpace/1024/1024;
            }

            // Zero or negative stored percentages fall back to 20.
            if (CurrentGame.PercentMinFreeRam > 0)
            {
                _percentMinFreeRam = CurrentGame.PercentMinFreeRam;
            }
            else
            {
                _percentMinFreeRam = 20;
            }

            Update("RamDiskExtraSpaceInMB");
            Update("PercentMinFreeRam");
            Update("MaxAvailableRamDiskExtraSpaceInMB");
        }

        private void InitLicensedFeatures()
        {
            _licensedFeatures.Clear();
        }

        private bool IsFeaturedEnabled(LicenseFeature feature, bool showUpgradeNow = true)
        {
            // The license service is asked only once per feature; later calls reuse the cached
            // Available value, and only LicenseFeatureAvailable.Yes counts as enabled.
            if (!_licensedFeatures.ContainsKey(feature))
            {
                _licensedFeatures.Add(feature,
                    LicenseService.GetFeature(new LicenseFeatureArgs {Feature = feature}).Available);
            }

            if (_licensedFeatures[feature] == LicenseFeatureAvailable.Yes)
            {
                return true;
            }

            if (showUpgradeNow)
            {
                Messenger.Default.Send(new ShowUpgradeNowMessage
                {
                    Origin = ShowUpgradeNowMessageOrigin.GameSettings
                });
            }

            return false;
        }

        private void UpdateCanCreateRamDisk()
        {
            // The check runs through TaskFactory only when licensed and UseRamDisk is true or
            // null; otherwise creation is reported as possible and advanced settings are disabled.
            if (RamDiskFeatureEnabled && (!UseRamDisk.HasValue || UseRamDisk.Value))
            {
                TaskFactory.Start("UpdateCanCreateRamDisk", () => CalculateCanRamDiskBeCreated(), null);
            }
            else
            {
                CanCreateRamDisk = true;
                AdvancedSettingsEnabled = false;
            }
        }

        private void CalculateCanRamDiskBeCreated()
        {
            // The game is the same object as CurrentGame, so the current megabyte and percent
            // values are written into the game itself before it is checked.
            var game = CurrentGame;

            game.ExtraRamDiskSpace = RamDiskExtraSpaceInMB*1024*1024;
            game.PercentMinFreeRam = PercentMinFreeRam;

            var sgArgs = new RamDiskArgs.CreateRamDiskArgs
            {
                Game = game
            };

            // The service's answer is kept as a base, then the checks run in order and the first
            // failure decides the warning: excluded game, then low disk space, then low memory
            // when only the base answer was negative.
            CanCreateRamDisk = RamDiskService.CanCreateRamDisk(sgArgs).Response == EResponse.Yes;
            if (RamDiskService.IsNotHardcodeExcluded(sgArgs).Response != EResponse.Yes)
            {
                CanCreateRamDiskWarningText = Localization.GameSetWarnNotSupported;
                CanCreateRamDisk = false;
            }
            else if (RamDiskService.HasEnoughDiskSpace(sgArgs).Response != EResponse.Yes)
            {
                CanCreateRamDiskWarningText = Localization.GameSetWarnLowDiskSpace;
                CanCreateRamDisk = false;
            }
            else if (!CanCreateRamDisk)
            {
                CanCreateRamDiskWarningText = Localization.GameSetWarnLowMemory;
            }

            // Refreshes the slider's upper limit for this game.
            var response = RamDiskService.GetMaxAvailableRamDiskExtraSpaceInMB(
                new RamDiskArgs.SelectedGameArgs {Game = CurrentGame});
            MaxAvailableRamDiskExtraSpaceInMB = response.ExtraRamDiskSpace;

            // After a check an undecided (null) UseRamDisk becomes true and advanced settings are
            // enabled.
            _useRamDisk = true;
            Update("UseRamDisk");
            AdvancedSettingsEnabled = true;
        }

        public bool OnShowView()
        {
            if (CurrentGame == null)
            {
                return false;
            }

            // Title combines the game's display name with the localized "Settings" text.
            PageTitle = String.Format("{0} {1}", CurrentGame.DisplayName, Localization.Settings);

            Update("PageTitle");
            Update("GameName");
            Update("CacheExists");
            IsExpanded = false;

            // Values must be loaded from this game before the check starts, because
            // CalculateCanRamDiskBeCreated writes RamDiskExtraSpaceInMB and PercentMinFreeRam back
            // into the game.
            InitRamDiskValues();
            InitLicensedFeatures();

            UpdateCanCreateRamDisk();

            return true;
        }

        public void OnHideView()
        {
            // Leaving the page saves the edits whenever SaveCommand allows it.
            if (SaveCommand.CanExecute(null))
            {
                SaveCommand.Execute(null);
            }
        }
    }
}
