/*
 * Backs the game list screen: it adds games picked from files and shortcuts, builds the list the
 * view shows, and starts, boosts, restores or cancels a boost for a chosen game. RecreateItemList
 * does its work on a background task. It reads games from GameService and fills Items through the
 * dispatcher, then copies them into ItemsForView, either all at once or a few at a time while the
 * view isn't animating. Boosting takes two steps: BoostCommand stores the entry in _boostEntry and
 * may first show the closing-apps warning, and Boost then hands the game to GameStarter. The
 * RAM-disk option is checked against license features cached in _licensedFeatures, and that cache
 * is emptied on every OnShowView. Boost state changes arrive through the BoostStateChanged event
 * and are turned into the IsBoosting, IsBoosted, IsRestoring and related flags.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Input;
using System.Windows.Threading;
using Dalrotia.GameBooster.Core.BackendInterfaces;
using Dalrotia.GameBooster.Core.CommonUtils;
using Dalrotia.GameBooster.Core.Contracts;
using Dalrotia.GameBooster.Core.Host;
using Dalrotia.GameBooster.Core.Service.Library;
using Dalrotia.GameBooster.Infractructure.Presentation.ViewModel;
using Dalrotia.GameBooster.Infrastructure.Presentation;
using Dalrotia.GameBooster.UI.Common;
using Dalrotia.GameBooster.UI.ViewModels.Utilities;
using IWshRuntimeLibrary;
using Microsoft.Practices.Unity;
using Text = Dalrotia.GameBooster.UI.Resources.Text.Localization;
using ThreadState = System.Threading.ThreadState;
using EResponse = Dalrotia.GameBooster.Core.Contracts.EResponse;
using LogModule = Dalrotia.GameBooster.Core.CommonUtils.LogModule;
using UpgradeNowMessage = Dalrotia.GameBooster.UI.Common.ShowUpgradeNowMessage;
using UpgradeNowMessageOrigin = Dalrotia.GameBooster.UI.Common.ShowUpgradeNowMessageOrigin;

namespace Dalrotia.GameBooster.UI.ViewModels
{
    /// <summary>
    /// Each property setter in this class stores its field and then calls Update with the
    /// property's name, so views bound to the property refresh. Commands come from GetCommand under
    /// a fixed name string.
    /// </summary>
    public class GamesViewModel : Dalrotia.GameBooster.Infrastructure.Presentation.ViewModel, IViewModelEvents
    {
        /// <summary>
        /// Holds the entry chosen by BoostCommand until Boost reads it. It has to stay set while
        /// the closing-apps warning is open, because ProceedClosingApps calls Boost later with no
        /// parameter. Boost sets it back to null when it runs to its end.
        /// </summary>
        private GameEntry _boostEntry;
        /// <summary>
        /// Caches the license availability of each feature. IsFeaturedEnabled fills it on first use
        /// and InitLicensedFeatures empties it on every OnShowView, so a license change is seen the
        /// next time the view is shown, not on every single check.
        /// </summary>
        private readonly IDictionary<LicenseFeature, LicenseFeatureAvailable> _licensedFeatures = new Dictionary<LicenseFeature, LicenseFeatureAvailable>();

        [Dependency]
        public IBoostService BoostService { get; set; }

        [Dependency]
        public IGameService GameService { get; set; }

        [Dependency]
        public IMixpanelService MixpanelService { get; set; }

        [Dependency]
        public IOpenFileDialog OpenFileDialog { private get; set; }

        [Dependency]
        public IMessageBox MessageBox { get; set; }

        [Dependency]
        public IBoostStateService BoostStateService { get; set; }

        [Dependency]
        public IRamDiskService RamDiskService { get; set; }

        [Dependency]
        public IStartGameService StartGameService { get; set; }

        [Dependency]
        public ISettingsService SettingsService { get; set; }

        [Dependency]
        public ILicenseServiceHost LicenseService { get; set; }

        public object Texts
        {
            get
            {
                // Resolves the localization object from the container on every read, rather than
                // holding it in a field.
                return Container.Resolve<Text>();
            }
        }

        /// <summary>
        /// True while the list has not been built or holds no GameEntry. The top-cards and
        /// filter-bar objects at the head of Items do not count, so a list holding only those two
        /// items still reports no games.
        /// </summary>
        public bool NoGames
        {
            get
            {
                if (Items!=null)
                {
                    return Items != null && !Items.Any(item => item is GameEntry);
                }
                return true;
            }
        }

        private int _selectedFilter;
        /// <summary>
        /// Index chosen in the filter bar. With 0 the list shows all games sorted by name; any
        /// other value shows up to five recently played games (see RecreateItemList). OnShowView
        /// writes the field directly, so loading the saved choice neither rebuilds the list nor
        /// saves it again.
        /// </summary>
        public int SelectedFilter
        {
            get
            {
                return _selectedFilter;
            }
            set
            {
                // A value of -1 is dropped, so the stored filter, the list and the saved setting
                // all stay as they were.
                if (value == -1)
                {
                    return;
                }
                _selectedFilter = value;
                // The field is set before the rebuild because the rebuild task reads
                // SelectedFilter itself to decide which list to build.
                RecreateItemList();
                SettingsService.SetValue(new SettingsSetArgs { Section = SettingsSections.UserInterface, Key = "SelectedGameFilter", Value = value.ToString() });
            }
        }

        /// <summary>
        /// Backing list for the view. Its first two items are the top-cards object and the filter
        /// bar, followed by the game items. Inside the rebuild task it is changed only through
        /// dispatcher.Invoke.
        /// </summary>
        public List<object> Items { get; set; }

        private ObservableCollection<object> _itemsForView;

        /// <summary>
        /// The collection the view binds to. It is either replaced whole or grown step by step from
        /// Items during a rebuild; a new collection raises ItemsForView, while additions rely on
        /// the collection's own change events.
        /// </summary>
        public ObservableCollection<object> ItemsForView
        {
            get
            {
                return _itemsForView;
            }
            set
            {
                _itemsForView = value;
                Update("ItemsForView");
            }
        }

        private bool _isAnimating;

        /// <summary>
        /// Together with AnimationDone, this pauses the stepwise reveal in RecreateItemList. Items
        /// are appended only while both are false.
        /// </summary>
        public bool IsAnimating
        {
            get
            {
                return _isAnimating;
            }
            set
            {
                _isAnimating = value;
                Update("IsAnimating");
            }
        }

        private bool _showUltraBoostCard;

        /// <summary>
        /// OnContainerSet turns the card on; RemoveUltraBoostCard turns it off and records the
        /// dismissal.
        /// </summary>
        public bool ShowUltraBoostCard
        {
            get
            {
                return _showUltraBoostCard;
            }
            set
            {
                _showUltraBoostCard = value;
                Update("ShowUltraBoostCard");
            }
        }
		
        public ICommand LearnNowCommand
        {
            // Clears the selection first, so the explanation dialog opens with no game tied to it.
            // The close commands then find SelectedGame null and change no game.
            get { return GetCommand("LearnNowCommand", () =>
                        {
                            SelectedGame = null;
                            RAMDiskExplanationDlgVisible = true;
                        });}
        }
        
        public ICommand CloseLearnNowCommand
        {
            // Closing the explanation this way declines the RAM disk. UseRamDisk of the selected
            // game is cleared in memory and also saved through GameService before the selection
            // and the dialog are reset.
            get { return GetCommand("CloseLearnNowCommand", () =>
                        {
                            if (SelectedGame != null)
                            {
                                SelectedGame.UseRamDisk = false;
                                GameService.SetUseRamDisk(new GameSetUseRamDiskArgs
                                {
                                    Id = SelectedGame.Id,
                                    Value = SelectedGame.UseRamDisk
                                });
                            }

                            SelectedGame = null;
                            RAMDiskExplanationDlgVisible = false;
                        }); }
        }

        public ICommand CloseLearnNowKeepUBActivatedCommand
        {
            get
            {
                // Keeps the RAM disk on only when the feature is licensed. Without the license the
                // flag is cleared in memory, and ProBadgeCommand then saves the false value,
                // closes the dialog and asks for an upgrade. With the license only the selection
                // and the dialog are reset, and the game keeps the value ActivateUltraBoostCommand
                // already saved.
                return GetCommand("CloseLearnNowKeepUBActivatedCommand", () =>
                {
                    if (!IsFeaturedEnabled(LicenseFeature.RamDisk))
                    {
                        if (SelectedGame != null)
                        {
                            SelectedGame.UseRamDisk = false;
                        }
                            
                        ProBadgeCommand.Execute(null);
                    }
                    else
                    {
                        SelectedGame = null;
                        RAMDiskExplanationDlgVisible = false;
                    }
                });
            }
        }

        public ICommand ActivateUltraBoostCommand
        {
            get
            {
                // Acts on the UseRamDisk value the game holds when the command runs; the
                // can-execute check rejects a null game. A true value seen for the first time
                // ("ShowedUltraBoostExplanation" still No) opens the explanation, marks it shown
                // and saves true, and the dialog's close commands then decide whether it stays.
                // Later true values without a license are reverted and the method returns before
                // its own save. A false value goes straight to the save.
                return GetCommand<Game>("ActivateUltraBoostCommand", game =>
                  {
                      SelectedGame = game;
                      if (SelectedGame != null)
                      {
                          if (SelectedGame.UseRamDisk)
                          {
                              if (SettingsService.GetValue(new SettingsGetArgs { Section = SettingsSections.General, Key = "ShowedUltraBoostExplanation", Default = DefaultValue.No }).Value == DefaultValue.No)
                              {
                                  RAMDiskExplanationDlgVisible = true;
                              }
                              else
                              {
                                  // This license check runs only once the explanation has been
                                  // shown. On the first activation the dialog opens even without a
                                  // license, and CloseLearnNowKeepUBActivatedCommand checks the
                                  // license there.
                                  if (!IsFeaturedEnabled(LicenseFeature.RamDisk))
                                  {
                                      SelectedGame.UseRamDisk = false;
                                      ProBadgeCommand.Execute(null);
                                      RAMDiskExplanationDlgVisible = false;
                                      return;
                                  }
                              }

                              // Reached in the first-time case, with the dialog open, and in the
                              // licensed case. From this point the explanation counts as shown,
                              // and later activations skip the dialog.
                              SettingsService.SetValue(new SettingsSetArgs { Section = SettingsSections.General, Key = "ShowedUltraBoostExplanation", Value = DefaultValue.Yes });
                          }

                          GameService.SetUseRamDisk(new GameSetUseRamDiskArgs
                          {
                              Id = SelectedGame.Id,
                              Value = SelectedGame.UseRamDisk
                          });
                      }
                  }, game => game != null);
            }
        }

        public ICommand RemoveUltraBoostCard
        {
            get
            {
                // Records "ShowedUltraBoostCard" as Yes. OnContainerSet still shows the card again
                // while the RAM disk feature isn't licensed.
                return GetCommand("RemoveUltraBoostCard", () =>
                {
                    ShowUltraBoostCard = false;
                    SettingsService.SetValue(new SettingsSetArgs { Section = SettingsSections.General, Key = "ShowedUltraBoostCard", Value = DefaultValue.Yes });
                });
            }
        }

        private string _noGamesText;

        /// <summary>
        /// Emptied at the start of every rebuild. It is set to a localized message when the chosen
        /// filter turns up no games.
        /// </summary>
        public string NoGamesText
        {
            get
            {
                return _noGamesText;
            }
            set
            {
                _noGamesText = value;
                Update("NoGamesText");
            }
        }

        /// <summary>
        /// The folder the file dialog last ended in. It is kept only for this instance, so the next
        /// Add Game opens there; before any pick it opens on the common desktop.
        /// </summary>
        private string _lastAddGameDirectory;

        public ICommand AddGameCommand
        {
            get
            {
                // For each picked file: resolve its game folder, skip duplicates, ask for
                // confirmation for batch files, build a Game either as a Steam shortcut or as a
                // plain process, then add it through GameService. Files that fail a step are
                // skipped one at a time, so the rest of a multi-selection is still added.
                return GetCommand("AddGameCommand", () =>
                {
                    MixpanelService.SendClickEvent(new MixpanelSendEventArgs { Section = "add game"});
                    OpenFileDialog.Multiselect = true;
                    OpenFileDialog.Filter = Text.Applications + "(*.exe, *.lnk, *.bat, *.cmd)|*.exe;*.lnk;*.bat;*.cmd";
                    // With dereferencing off, the dialog returns the .lnk path itself instead of
                    // its target, so GetGameFolderPath can read the shortcut's working directory.
                    OpenFileDialog.DereferenceLinks = false;
                    if (!string.IsNullOrEmpty(_lastAddGameDirectory))
                    {
                        OpenFileDialog.InitialDirectory = _lastAddGameDirectory;
                    }
                    else
                    {
                        OpenFileDialog.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.CommonDesktopDirectory);
                    }
                    
                    if (OpenFileDialog.ShowDialog() == true)
                    {
                        _lastAddGameDirectory = OpenFileDialog.CurrentDirectory;
                        foreach (string s in OpenFileDialog.FileNames)
                        {
                            bool confirmationNeeded;
                            // A batch file, or a shortcut to one, sets confirmationNeeded, because
                            // its folder is guessed from the executable the batch file starts.
                            string gamePath = GetGameFolderPath(s, out confirmationNeeded);
                            string gameName = Path.GetFileNameWithoutExtension(s);
                            // A file counts as a duplicate when an existing entry has the same
                            // executable path, or the same folder and the same file name without
                            // extension. For example, x.exe and a shortcut x.lnk whose working
                            // directory is that exe's folder are treated as one game.
                            if (!Items.Any(item => (item is GameEntry) && (
                                    (item as GameEntry).Game.ExecutablePath.Equals(s) ||
                                    ((item as GameEntry).Game.FolderPath == gamePath && (item as GameEntry).Game.Name.Equals(gameName))
                                )))
                            {
                                if (confirmationNeeded)
                                {
                                    // The dialog's view model is resolved by its type name and
                                    // given the path. After ShowDialog returns, Cancelled and the
                                    // possibly edited GamePath are read back from that same
                                    // object.
                                    var cotroller = (PathConfirmationDialogViewModel)Container.Resolve<object>(typeof(PathConfirmationDialogViewModel).Name);
                                    cotroller.GamePath = gamePath;
                                    Container.Resolve<IShow>("PathConfirmationDialog").ShowDialog();
                                    if (cotroller.Cancelled)
                                    {
                                        continue;
                                    }

                                    gamePath = cotroller.GamePath;
                                }
                                
                                // An empty path means the file could not be resolved. The warning
                                // appears only when a single file was picked, so a multi-file
                                // selection skips unresolved files silently. GetBatTarget shows
                                // its own message for batch files.
                                if (string.IsNullOrEmpty(gamePath))
                                {
                                    if (OpenFileDialog.FileNames.Count() == 1)
                                    {
                                        MessageBox.Show(Text.GameNotFound, Text.DalrotiaGameBooster, MessageBoxButton.Ok, MessageBoxImage.Warning);
                                    }
                                    
                                    continue;
                                }

                                var game = new Game();
                                // A Steam internet shortcut is identified by the number at the end
                                // of its URL and located through Steam's manifests, not by an
                                // executable path, so ExecutablePath is never set for it.
                                if (IsSteamLink(s))
                                {
                                    game.Name = gameName;
                                    game.StartMode = Game.StartModes.Steam;

                                    int gameId = GetLauncherId(s);
                                  
                                    // The file is skipped when the id equals -1 or a Steam-mode
                                    // Game in Items already has the same LauncherId.
                                    if (gameId == -1 || Items.Any(item =>
                                        (item is Game && (item as Game).LauncherId.Equals(gameId)) &&
                                        (item as Game).StartMode == Game.StartModes.Steam))
                                    {
                                        continue;
                                    }

                                    game.LauncherId = gameId;

                                    string steamFolder = GetSteamGameFolder(gameId);
                                    if (steamFolder == null)
                                    {
                                        // This warning is shown even when several files were
                                        // picked, unlike the one for an empty path above.
                                        MessageBox.Show(Text.GameNotFound, Text.DalrotiaGameBooster, MessageBoxButton.Ok, MessageBoxImage.Warning);
                                        continue;
                                    }
                                   
                                    game.FolderPath = steamFolder;

                                    // The icon path comes from the shortcut's IconFile= line when
                                    // there is one. Steam games also skip the background icon
                                    // search below.
                                    string iconPath = GetIconFromInternetShortcut(s);

                                    if (iconPath != null)
                                    {
                                        game.PathIcon = iconPath;
                                    }
                                }
                                else
                                {
                                    // A .url shortcut that doesn't point to Steam is ignored.
                                    if (s.EndsWith(".url"))
                                    {
                                        continue;
                                    }

                                    game.ExecutablePath = s;
                                    game.Name = Path.GetFileNameWithoutExtension(s);
                                    game.FolderPath = gamePath;
                                    game.StartMode = Game.StartModes.Process;
                                }

                                // Games added by hand start out as favorites.
                                game.IsFavorite = true;
                                
                                // Only games the service accepted are added. For non-Steam games
                                // the icon lookup, which may scan the game folder recursively,
                                // runs on a background task, and the game is saved again once
                                // PathIcon is filled in.
                                if (GameService.AddGame(game).Response == EResponse.Success)
                                {
                                    if (game.StartMode != Game.StartModes.Steam)
                                    {
                                        TaskFactory.Start("GetIconForGame", () =>
                                        {
                                            game.PathIcon = GetGamePathIcon(game);
                                            GameService.SaveGame(game);
                                        });
                                    }
                                    Items.Add(game);
                                    
                                }
                            }
                            
                        }
                        // Setting the filter to 0 rebuilds the whole list from GameService, which
                        // replaces the Game objects just added to Items with GameEntry items, and
                        // also saves 0 as the chosen filter.
                        SelectedFilter = 0;
                        Update("NoGames");
                    }
                });
            }
        }
        
        public ICommand SettingsCommand
        {
            get
            {
                // A null parameter does nothing. The settings view model is resolved by type name
                // and given the game; `as` leaves CurrentGame null for a parameter that isn't a
                // Game. The main GameBoosterViewModel then switches its content to the
                // "GameListSettings" view with a flip animation.
                return GetCommand<object>("SettingsCommand", o =>
                {
                    if (o == null)
                    {
                        return;
                    }
                    MixpanelService.SendClickEvent (new MixpanelSendEventArgs{Section = "edit game"});
                    
                    var controller = (GameListSettingsViewModel) Container.Resolve<object>(typeof (GameListSettingsViewModel).Name);
                    controller.CurrentGame = o as Game;

                    var viewModel = Container.Resolve<object>("GameBoosterViewModel") as GameBoosterViewModel;
                    viewModel.SetContentView("GameListSettings", PanelAnimationInfo.Animation.FlipInRight, PanelAnimationInfo.Direction.Right, 0.5, 0, .5);
                });
            }
        }
        
        public ICommand RemoveGameCommand
        {
            get
            {
                // The steps run in order: remove the game from Items, restore the boost if this
                // game is the boosted one, delete its RAM disk image, then remove it through the
                // service. The list is rebuilt only when the service removal succeeds; otherwise
                // Items simply lacks the game until the next rebuild.
                return GetCommand<object>("RemoveGameCommand", p =>
                {
                    if (p == null || !(p is Game))
                    {
                        return;
                    }
                    var game = (Game) p;

                    MixpanelService.SendClickEvent(new MixpanelSendEventArgs {Section = "remove game"});
                    
                    Items.Remove(game);
                    if (BoostStateService.GetBoostState().BoostedGame == game)
                    {
                        this.BoostService.Restore(game);
                    }

                    this.RamDiskService.DeleteImageFile(new RamDiskArgs.SelectedGameArgs { Game = game });

                    if (GameService.RemoveGame(game).Response == EResponse.Success)
                    {
                        this.RecreateItemList();
                    }

                    Update("NoGames");
                });
            }
        }


        public ICommand ProceedClosingApps
        {
            get
            {
                // Confirm path of the closing-apps warning. It hides the dialog, saves the "don't
                // show again" choice when the flag is set, then boosts the entry BoostCommand
                // stored in _boostEntry.
                return GetCommand<object>("ProceedClosingApps", obj =>
                {
                    ClosingAppsWarningDlgVisible = false;
                    if (DontShowClosingAppsWarning)
                    {
                        SettingsService.SetValue(new SettingsSetArgs { Section = SettingsSections.General, Key = "CloseAppsWarnDialog", Value = DefaultValue.Yes });
                    }
                    Boost();
                });
            }
        }

        public ICommand CancelClosingApps
        {
            get
            {
                // Only hides the dialog. _boostEntry keeps the entry until the next BoostCommand
                // replaces it.
                return GetCommand<object>("CancelClosingApps", obj =>
                {
                    ClosingAppsWarningDlgVisible = false;
                });
            }
        }

        private bool _closingAppsWarningDlgVisible;

        public bool ClosingAppsWarningDlgVisible
        {
            get
            {
                return _closingAppsWarningDlgVisible;
            }
            set
            {
                _closingAppsWarningDlgVisible = value;
                this.Update("ClosingAppsWarningDlgVisible");
            }
        }

        /// <summary>
        /// Order matters here: license check, existence check, marking the entry as clicked, then
        /// GameStarter.StartGame with a callback that boosts and may start the game. _boostEntry
        /// must be set by BoostCommand before this runs.
        /// </summary>
        private void Boost()
        {
            var game = _boostEntry.Game;
            MixpanelService.SendClickEvent(new MixpanelSendEventArgs { Section = "start game" });

            // We need to check whether the user has license to boost here, so that he doesn't boost and perform cleanups
            //  when the OS is being restarted. 
            var gameStarter = new GameStarter(Container);
            if (!gameStarter.HasValidLicense())
            {
                // Without a valid license an upgrade prompt is broadcast through Messenger and
                // nothing is boosted.
                Messenger.Default.Send(new UpgradeNowMessage { Origin = UpgradeNowMessageOrigin.LicenseExpiration });
                return;
            }

            // A game the start service can't find only produces a warning, before any boost work
            // starts.
            if (StartGameService.GameExists(game).Response == EResponse.Failed)
            {
                MessageBox.Show(Text.GameNotFound, Text.DalrotiaGameBooster, MessageBoxButton.Ok, MessageBoxImage.Warning);
                return;
            }
            
            // Marks the entry in the list. The PreGameBoosted branch of the state handler clears
            // this mark on every entry again.
            _boostEntry.BoostClicked = true;

            // Inside the callback, a null game or one whose DisplayName is "Default" gets the
            // parameterless BoostGame overload; any other game is boosted with its own settings.
            // The callback returns false only when starting the game after a clean boost fails.
            if (!gameStarter.StartGame(game, (Game gm) =>
            {
                if (gm != null && gm.DisplayName != "Default")
                {
                    gameStarter.BoostGame(gm, HandleBoostError);
                }
                else
                {
                    gameStarter.BoostGame(HandleBoostError);
                }

                // The game is started only when start-after-boost is on and the boost reported
                // Success. If the start fails, IsStarted goes back to false and the option is
                // switched off; its setter also saves "0".
                if (gm != null && this.StartGameAfterBoost && gameStarter.LastError == BoostError.Success)
                {
                    this.IsStarted = true;
                    bool success = this.StartGameService.StartGame(gm, true).Response == EResponse.Success;
                    if (!success)
                    {
                        this.IsStarted = false;
                        this.StartGameAfterBoost = false;
                    }
                    return success;
                }

                // Reached when no game was given, the option is off, or the boost reported an
                // error. In that last case the option is switched off and saved as "0".
                if (StartGameAfterBoost)
                {
                    StartGameAfterBoost = false;
                }

                return true;
            }))
            {
                // When StartGame returns false, the state is set back to PreGameBoosted. The state
                // handler reacts by hiding the progress display and clearing BoostClicked.
                BoostStateService.UpdateBoostState(BoostState.PreGameBoosted, appIsShuttingDown: false);
            }

            _boostEntry = null;
        }

        public ICommand BoostCommand
        {
            get
            {
                // Parameters that aren't a GameEntry are ignored. Without the RAM disk license,
                // UseRamDisk is cleared only in memory for this boost; the saved setting is not
                // changed here.
                return GetCommand<object>("BoostCommand", obj =>
                {
                    if (!(obj is GameEntry))
                    {
                        return;
                    }
                    var ge = obj as GameEntry;

                    _boostEntry = ge;
                    var game = _boostEntry.Game;

                    if(game.UseRamDisk && !IsFeaturedEnabled(LicenseFeature.RamDisk))
                    {
                        game.UseRamDisk = false;
                    }

                    // "BackgroundApps" defaults to "1", so closing other apps counts as enabled
                    // unless it was turned off.
                    var closeAppsEnabled = SettingsService.GetValue(new SettingsGetArgs
                    {
                        Section = SettingsSections.Boost,
                        Key = "BackgroundApps",
                        Default = "1"
                    }).Value == "1";

                    var boost = true;
                    if (closeAppsEnabled)
                    {
                        // The suppression flag is read again from settings on each boost, so the
                        // dialog's option starts from the saved value. When the warning is shown,
                        // the boost waits for ProceedClosingApps.
                        DontShowClosingAppsWarning = SettingsService.GetValue(new SettingsGetArgs
                        {
                            Section = SettingsSections.General,
                            Key = "CloseAppsWarnDialog",
                            Default = DefaultValue.No
                        }).Value == DefaultValue.Yes;

                        if (!DontShowClosingAppsWarning)
                        {
                            ClosingAppsWarningDlgVisible = true;
                            boost = false;
                        }
                    }

                    if (boost)
                    {
                        Boost();
                    }
                });
            }
        }
        
        public ICommand RestoreCommand
        {
            get
            {
                return GetCommand<Game>("RestoreCommand", g =>
                {
                    // The restore runs on a background task, so the command returns at once.
                    TaskFactory.Start("RestoreGame", () =>
                    {
                        BoostService.Restore(g);
                    });
                });
            }
        }
        
        public ICommand StartCommand
        {
            get
            {
                // IsStarted is set on the calling thread before the background start. On failure
                // only the warning is shown, and it is sent through the application dispatcher so
                // the message box runs on the UI thread.
                return GetCommand<Game>("StartCommand", g =>
                {
                    IsStarted = true;
                    TaskFactory.Start("StartGame", () =>
                    {
                        var r = StartGameService.StartGame(g, true);
                        if (r.Response != EResponse.Success)
                        {
                            System.Windows.Application.Current.Dispatcher.Invoke(new Action(() =>
                            {
                                MessageBox.Show(Text.GameNotStarted, Text.DalrotiaGameBooster, MessageBoxButton.Ok, MessageBoxImage.Warning);
                            }));
                        }
                    });
                });
            }
        }

        /// <summary>
        /// _isCreatingList marks a running rebuild: TryStartCreatingList claims it, and it is
        /// released when the reveal finishes or the task ends. _cancelRecreation asks a running
        /// rebuild to stop its stepwise reveal. _searchedNewGames lets SearchNewGames run once per
        /// instance.
        /// </summary>
        private bool _isCreatingList;
        private bool _cancelRecreation;
        private bool _searchedNewGames;
        
        public ICommand CancelCommand
        {
            get
            {
                return GetCommand("CancelCommand", () =>
                {
                    // The flags switch the view to cancelling and restoring and clear boosting,
                    // boosted and started. IsCancelling and IsRestoring are reset later by the
                    // delayed step in the PreGameBoosted branch of the state handler.
                    TaskFactory.Start("CancelBoost", () =>
                    {
                        IsCancelling = true;
                        IsBoosting = false;
                        IsBoosted = false;
                        IsStarted = false;
                        IsRestoring = true;
                        BoostService.Restore(null, true);
                    });
                });
            }
        }
        
        public ICommand ProBadgeCommand
        {
            get
            {
                // Serves both as its own command and as the path other commands take when the RAM
                // disk isn't licensed. It clears and saves the selected game's UseRamDisk, closes
                // the explanation, then broadcasts an upgrade prompt.
                return GetCommand("ProBadgeCommand", () =>
                {
                    if (SelectedGame != null)
                    {
                        SelectedGame.UseRamDisk = false;

                        GameService.SetUseRamDisk(new GameSetUseRamDiskArgs
                        {
                            Id = SelectedGame.Id,
                            Value = SelectedGame.UseRamDisk
                        });
                    }

                    SelectedGame = null;
                    RAMDiskExplanationDlgVisible = false;

                    Messenger.Default.Send(new UpgradeNowMessage { Origin = UpgradeNowMessageOrigin.LicenseExpiration });
                });
            }
        }

        /// <summary>
        /// Set once the one-time setup in OnShowView has run.
        /// </summary>
        private bool _initialized;

        public bool OnShowView()
        {
            if (!_initialized)
            {
                // Subscribing inside the _initialized guard means repeated showings add no
                // duplicate handlers. OnHideView leaves the subscription in place.
                BoostStateService.BoostStateChanged += BoostStateService_BoostStateChanged;
                

                var startAfterBoostResponse = SettingsService.GetValue(new SettingsGetArgs { Section = SettingsSections.UserInterface, Key = "StartGameAfterBoost", Default = "1" });
                // Written to the field, not the property, so loading the value doesn't save it
                // straight back.
                _startGameAfterBoost = startAfterBoostResponse.Value == "1";
                

                var selectedFilterResponse = SettingsService.GetValue(new SettingsGetArgs { Section = SettingsSections.UserInterface, Key = "SelectedGameFilter", Default = "0" });
                // The stored value must be integer text. int.Parse throws on anything else.
                _selectedFilter = int.Parse(selectedFilterResponse.Value);

                // The boost steps are loaded once, on first showing.
                BoostSteps = BoostStateService.GetBoostables().BoostableStates;

                RecreateItemList();
                _initialized = true;

            }
            // Runs on every showing, including the first, so license checks after this point ask
            // LicenseService again.
            InitLicensedFeatures();
            return true;
        }

        /// <summary>
        /// Reads the current state from BoostStateService when the handler runs rather than from
        /// the event arguments. PostGameRestored and states not listed leave the flags unchanged.
        /// </summary>
        private void BoostStateService_BoostStateChanged(object sender, EventArgs e)
        {
            switch (BoostStateService.GetBoostState().BoostState)
            {
                // Boosted and running: the progress flags are cleared and IsBoosted and IsRunning
                // are set.
                case BoostState.Initialized:
                    {
                        IsBoosting = false;
                        IsBoosted = true;
                        IsRunning = true;
                        IsRestoring = false;
                    }
                    break;
                case BoostState.PreGameBoosted:
                    {
                        // Progress is hidden and BoostClicked cleared at once. IsRestoring and
                        // IsCancelling are reset later on a background task, after the wait
                        // described below.
                        ShowBoostProgress = false;
                        foreach (var item in Items)
                        {
                            if (item is GameEntry)
                            {
                                (item as GameEntry).BoostClicked = false;
                            }
                        }

                        TaskFactory.Start("SetPropsToNotBoosted", () =>
                        {
                            // There should be a wait here, so that the transition back to not boosted doesn't happen immediately (~0.5s)
                            System.Threading.Thread.Sleep(550);
                            IsRestoring = false;
                            IsCancelling = false;
                        });
                    }
                    break;
                case BoostState.PreGameBoosting:
                    {
                        IsRestoring = false;
                        IsBoosting = true;
                        ShowBoostProgress = true;
                    }
                    break;
                case BoostState.Restored:
                    {
                        IsBoosted = false;
                        IsStarted = false;
                        IsRunning = false;
                        // IsRestoring stays true until PreGameBoosting, Initialized or the delayed
                        // PreGameBoosted step clears it.
                        IsRestoring = true;

                    }
                    break;
                case BoostState.PostGameRestored:
                    break;
                // A failed boost still leaves IsBoosted set to true, with IsBoosting cleared.
                case BoostState.PreGameBoostFailure:
                    {
                       this.IsBoosting = false;
                        this.IsBoosted = true;
                    }
                    break;
                default:
                    break;
            }
        }

        public void OnHideView()
        {
            
        }

        /// <summary>
        /// The filter starts at 0 here; OnShowView loads the saved filter later. The ultra boost
        /// card is shown unless it was dismissed and the RAM disk feature is licensed. The license
        /// check here fills the cache before any OnShowView has cleared it.
        /// </summary>
        protected override void OnContainerSet()
        {
            base.OnContainerSet();
            this._selectedFilter = 0;

            if (this.SettingsService.GetValue(new SettingsGetArgs { Section = SettingsSections.General, Key = "ShowedUltraBoostCard", Default = DefaultValue.No }).Value != DefaultValue.Yes || !RamDiskFeatureEnabled)
            {
                ShowUltraBoostCard = true;
            }
        }

        /// <summary>
        /// Set by the view. While it is true the stepwise reveal adds no more items.
        /// </summary>
        public bool AnimationDone { get; set; }

        /// <summary>
        /// Guards only the check-and-claim in TryStartCreatingList.
        /// </summary>
        private readonly object _createListLock = new object();

        /// <summary>
        /// Claims the rebuild flag under the lock and resets the cancel request, so a new rebuild
        /// is not stopped by a request meant for the previous one. Returns false while another
        /// rebuild holds the flag.
        /// </summary>
        private bool TryStartCreatingList()
        {
            lock (_createListLock)
            {
                if (_isCreatingList)
                {
                    return false;
                }
                _cancelRecreation = false;
                _isCreatingList = true;
                return true;
            }
        }

        /// <summary>
        /// Starts a rebuild. Any running rebuild is asked to stop its reveal; otherwise the view
        /// first gets just the two header items. A background task then claims the flag, fills
        /// Items according to SelectedFilter, and shows the result. When the list is finished it
        /// calls SearchNewGames.
        /// </summary>
        private void RecreateItemList()
        {
            // A running rebuild is only asked to stop revealing items. ItemsForView isn't reset
            // here, and the new task waits below until the old one releases the flag.
            if (_isCreatingList)
            {
                _cancelRecreation = true;
            }
            else
            {
                var newItemList = new List<object>();
                newItemList.Add(new GameListTopCards());
                newItemList.Add(new GameFilters
                {
                    Items = new List<string> {Text.AllGames, Text.LastPlayedGames}
                });
                ItemsForView = new ObservableCollection<object>(newItemList);
            }
            NoGamesText = "";

            TaskFactory.Start("RecreateList", () =>
            {
                var dispatcher = Container.Resolve<Dispatcher>();
                int dispatcherWait = 0;
                // Polls every 50 ms. Counting from 0 and leaving once the counter passes 100, the
                // task gives up after 102 sleeps, about 5.1 s, and that rebuild is dropped.
                while (!TryStartCreatingList())
                {
                    Thread.Sleep(50);
                    if (dispatcherWait > 100)
                    {
                        return;
                    }
                    dispatcherWait++;
                    // wait until ending the previous reacting list
                }
                // Every change to Items in this task goes through dispatcher.Invoke, which runs it
                // on the dispatcher's thread and waits for it to finish.
                dispatcher.Invoke(new Action(() =>
                {
                if (Items == null)
                {
                    Items = new List<object>();
                }
                else
                {
                    Items.Clear();
                }
                Items.Add(new GameListTopCards());

                Items.Add(new GameFilters
                {
                    Items = new List<string> { Text.AllGames, Text.LastPlayedGames }
                });
                }));

                // The game list is fetched on the worker thread. If the request fails, Items keeps
                // only the two header items.
                GameListResponse response = this.GameService.GetGames();
                if (response.Response == EResponse.Success)
                {
                    int count = 0;
                    if (SelectedFilter == 0)
                    {
                        // Sorted with string.Compare on DisplayName, which uses the current
                        // culture.
                        response.Games.Sort((x, y) => string.Compare(x.DisplayName, y.DisplayName));
                        foreach (Game game in response.Games)
                        {
                            GameEntry item = new GameEntry(game);

                            var createArgs = new RamDiskArgs.CreateRamDiskArgs { Game = game };

                            // The entry is marked as RAM disk capable when the service doesn't
                            // exclude the game.
                            item.SupportedForRamDisk = this.RamDiskService.IsNotHardcodeExcluded(createArgs).Response == EResponse.Success;

                            dispatcher.Invoke(new Action(() =>
                            {
                                this.Items.Add(item);
                            }));
                            count++;
                        }
                        this.Update("NoGames");

                        int delayCount = 0;
                        // The total includes the two header items. With 18 games it is 20.
                        int total = this.Items.Count;

                        // Short lists are shown at once. Longer ones start with their first six
                        // items and grow in the loop below.
                        if (total < 6)
                        {
                            dispatcher.Invoke(new Action(() =>
                            {
                                this.ItemsForView = new ObservableCollection<object>(this.Items);
                            }));
                        }
                        else
                        {
                            dispatcher.Invoke(new Action(() =>
                            {
                                this.ItemsForView = new ObservableCollection<object>(this.Items.Take(6));
                                delayCount = 6;
                            }));
                            // With total 20 and delayCount 6, each pass adds one item and then
                            // four more while delayCount < 16. That gives 7 then 11, 12 then 16,
                            // then 17, 18, 19 and 20 one at a time. A further pass sees 20 shown
                            // out of 20 and releases the flag. Between passes the task sleeps 150
                            // ms, or 50 ms while the view is animating.
                            while (!this._cancelRecreation && this._isCreatingList)
                            {
                                while (!this._cancelRecreation && this._isCreatingList && !this.IsAnimating && !this.AnimationDone)
                                {
                                    dispatcher.Invoke(new Action(() =>
                                    {
                                        if (ItemsForView.Count >= Items.Count)
                                        {
                                            _isCreatingList = false;
                                        }
                                        else
                                        {
                                            this.ItemsForView.Add(this.Items[delayCount++]);
                                        }

                                        
                                        // The bound total - 4 keeps the four extra indexes within
                                        // Items: the largest starting value, total - 5, ends at
                                        // total - 1.
                                        if (delayCount < total - 4)
                                        {
                                            this.ItemsForView.Add(this.Items[delayCount++]);
                                            this.ItemsForView.Add(this.Items[delayCount++]);
                                            this.ItemsForView.Add(this.Items[delayCount++]);
                                            this.ItemsForView.Add(this.Items[delayCount++]);
                                        }
                                    }));
                                    Thread.Sleep(150);
                                }
                                Thread.Sleep(50);
                            }
                        }

                        // Checked only after the reveal finishes, so the no-games text appears
                        // last.
                        if (count == 0)
                        {
                            this.NoGamesText = Text.NoGames;
                        }
                    }
                    else
                    {

                        // Last Played
                        response.Games.Sort((x, y) => DateTime.Compare(y.LastPlayed, x.LastPlayed));
                        // After the descending sort, the first five games with a LastPlayed value
                        // other than the default are the five played most recently. Games never
                        // played are left out.
                        foreach (Game game in response.Games)
                        {
                            if (game.LastPlayed != default(DateTime) && count < 5)
                            {
                                var gameEntry = new GameEntry(game);

                                var createArgs = new RamDiskArgs.CreateRamDiskArgs { Game = game };

                                gameEntry.SupportedForRamDisk = this.RamDiskService.IsNotHardcodeExcluded(createArgs).Response == EResponse.Success;
                                dispatcher.Invoke(new Action(() =>
                                {
                                    this.Items.Add(gameEntry);
                                }));
                                count++;
                            }
                        }
                        
                        // The filtered list holds at most seven items, so it is shown at once
                        // without the stepwise reveal.
                        dispatcher.Invoke(new Action(() =>
                        {
                            this.ItemsForView = new ObservableCollection<object>(this.Items);
                        }));
                        
                        if (count == 0)
                        {
                            this.NoGamesText = Text.NoGamesFilter;
                        }
                    }
                }

                this.Update("SelectedFilter");
                this.Update("NoGames");
                // New games are searched for only once per instance, after the first rebuild
                // completes. The rebuild flag is released last.
                SearchNewGames();
                this._isCreatingList = false;
            });
        }
        
        /// <summary>
        /// Only a .url file, matched without regard to case, can qualify. The first URL= line
        /// decides, and it must contain "steam" in lower case.
        /// </summary>
        private bool IsSteamLink(string executablePath)
        {
            if (string.IsNullOrEmpty(executablePath))
            {
                return false;
            }
            if (!executablePath.EndsWith(".url", StringComparison.InvariantCultureIgnoreCase))
            {
                return false;
            }
            var lines = File.ReadLines(executablePath);
            foreach (var line in lines)
            {
                if (!line.StartsWith("URL="))
                {
                    continue;
                }
                return line.Contains("steam");
            }
            return false;
        }
        
        private int GetLauncherId(string shortcutFile)
        {
            var lines = File.ReadLines(shortcutFile);
            var stringId = "";
            foreach (var line in lines)
            {
                if (!line.StartsWith("URL="))
                {
                    continue;
                }
                stringId = line.Substring(line.LastIndexOf('/') + 1);
                break;
            }
            var result = -1;
            int.TryParse(stringId, out result);
            return result;
        }

        /// <summary>
        /// Returns the text after the last '=' of the first IconFile= line, or null when the file
        /// has no such line.
        /// </summary>
        private string GetIconFromInternetShortcut(string shortcutFile)
        {
            var lines = File.ReadLines(shortcutFile);
            foreach (var line in lines)
            {
                if (!line.StartsWith("IconFile="))
                {
                    continue;
                }
                return line.Substring(line.LastIndexOf('=') + 1);
            }

            return null;
        }
        
        /// <summary>
        /// Looks for the game's manifest in each Steam library listed in libraryfolders.vdf and
        /// then in the Steam install itself. Returns
        /// &lt;folder&gt;\steamapps\common\&lt;installdir&gt;, or null when nothing matches or an
        /// error is logged.
        /// </summary>
        private string GetSteamGameFolder(int gameId)
        {
            var steamPath = SystemPaths.GetSteamPath(Container.Resolve<IRegistryBackend>());
            if (steamPath == null)
            {
                return null;
            }

            try
            {
                var folders = new List<string>();
                var libraryContentFile = Path.Combine(steamPath, "steamapps\\libraryfolders.vdf");
                // Without this file the method returns null and the fallback below is never tried.
                if (!File.Exists(libraryContentFile))
                {
                    return null;
                }
                var libraryFolders = ParsingVdfFile.PARSEVDF(libraryContentFile);
                foreach (var keyValue in libraryFolders)
                {
                    int _;
                    // Only entries whose key is a number are taken as library folder paths; any
                    // other key is skipped.
                    if (int.TryParse(keyValue.Key, out _))
                    {
                        folders.Add(libraryFolders[keyValue.Key]);
                    }
                }

                foreach (var folder in folders)
                {
                    var appsPath = new DirectoryInfo(folder + "\\steamapps");
                    // The manifest is named after the numeric id, so id 440 looks for
                    // appmanifest_440.acf.
                    var filePath = Path.Combine(appsPath.FullName, "appmanifest_" + gameId + ".acf");
                    if (!File.Exists(filePath))
                    {
                        continue;
                    }
            
                    var gameManifestFile = new DirectoryInfo(filePath).FullName;

                    var gameInfo = ParsingVdfFile.PARSEVDF(gameManifestFile);
                    var installdir = "";
                    installdir = gameInfo["installdir"];

                    return Path.Combine(appsPath.FullName, "common", installdir);
                }
            }
            catch(Exception ex)
            {
                // Any error in the library scan returns null, so the fallback below isn't reached.
                Log.Error(LogModule.Games, ex.Message);
                return null;
            }

            try
            {
                if (steamPath == null)
                {
                    return null;
                }

                // Fallback for when no listed library holds the manifest: the steamapps folder
                // under the Steam install path.
                var filePath = Path.Combine(steamPath + "\\steamapps\\", "appmanifest_" + gameId + ".acf");

                if (!File.Exists(filePath))
                {
                    return null;
                }

                var gameManifestFile = new DirectoryInfo(filePath).FullName;

                var gameInfo = ParsingVdfFile.PARSEVDF(gameManifestFile);
                var installdir = "";
                installdir = gameInfo["installdir"];

                return Path.Combine(steamPath + "\\steamapps\\", "common", installdir);
            }
            catch (Exception ex)
            {
                Log.Error(LogModule.Games, ex.Message);
                return null;
            }
        }

        /// <summary>
        /// Works out the folder a game lives in. Shortcuts are resolved through WshShell to their
        /// target and working directory, and batch files are resolved to the executable they start.
        /// Returns "" when the target can't be found, and sets confirmationNeeded for batch
        /// targets.
        /// </summary>
        private string GetGameFolderPath(string executablePath, out bool confirmationNeeded)
        {
            confirmationNeeded = false;
            string result;

            if (FileUtils.IsShortcut(executablePath))
            {
                var shell = new WshShell();
                var shortCutData = (IWshShortcut)shell.CreateShortcut(executablePath);
                string targetPath = shortCutData.TargetPath;
                string workingDirectory = shortCutData.WorkingDirectory;

                // wshshell fails with 32-bit apps on 64-bit OSes
                if (!FileUtils.FileExistsEnv(targetPath))
                {
                    targetPath = FileUtils.Adjust64Path(targetPath);
                    workingDirectory = FileUtils.Adjust64Path(workingDirectory);

                    // After the 64-bit path adjustment the target must exist, or an empty path is
                    // returned.
                    if (!File.Exists(targetPath))
                    {
                        return "";
                    }
                }

                // For a shortcut to a batch file, the folder comes from the executable the batch
                // file starts, falling back to the batch file's own folder.
                if (FileUtils.IsBatOrCmd(targetPath))
                {
                    string batTarget = GetBatTarget(targetPath);
                    if (string.IsNullOrEmpty(batTarget))
                    {
                        return "";
                    }

                    result = FileUtils.GetFileDirectory(batTarget);
                    if (string.IsNullOrEmpty(result))
                    {
                        result = Path.GetDirectoryName(targetPath);
                    }

                    confirmationNeeded = true;
                }
                else // .exe
                {
                    // For a shortcut to an executable, the working directory is used, with common
                    // architecture subfolders trimmed off so the game's root folder is stored.
                    string targetFolder = workingDirectory;
                    if (targetFolder.EndsWith("\\bin\\x64\\"))
                    {
                        // Both suffixes are 9 characters long: "C:\Game\bin\x64\" becomes
                        // "C:\Game".
                        targetFolder = targetFolder.Remove(targetFolder.Length - 9);
                    }
                    else if (targetFolder.EndsWith("\\bin\\x32\\"))
                    {
                        targetFolder = targetFolder.Remove(targetFolder.Length - 9);
                    }
                    else if (targetFolder.EndsWith("\\Binaries\\Win32"))
                    {
                        // These suffixes are 15 characters long: "C:\Game\Binaries\Win64" becomes
                        // "C:\Game".
                        targetFolder = targetFolder.Remove(targetFolder.Length - 15);
                    }
                    else if (targetFolder.EndsWith("\\Binaries\\Win64"))
                    {
                        targetFolder = targetFolder.Remove(targetFolder.Length - 15);
                    }
                    else if (targetFolder.EndsWith("\\"))
                    {
                        targetFolder = targetFolder.Remove(targetFolder.Length - 1);
                    }

                    result = targetFolder;
                    // An empty or missing working directory falls back to the folder of the
                    // shortcut's target.
                    if (string.IsNullOrEmpty(result) || !Directory.Exists(result))
                    {
                        result = Path.GetDirectoryName(targetPath);
                    }
                }
            }
            else if (FileUtils.IsBatOrCmd(executablePath))
            {
                // A batch file picked directly also needs confirmation, since its folder is
                // guessed from the executable it starts.
                string batTarget = GetBatTarget(executablePath);
                if (string.IsNullOrEmpty(batTarget))
                {
                    return "";
                }

                result = FileUtils.GetFileDirectory(batTarget);
                confirmationNeeded = true;
            }
            else
            {
                result = Path.GetDirectoryName(executablePath);
            }

            return result;
        }

        /// <summary>
        /// A file that isn't a batch file comes back unchanged. For a batch file, the first line
        /// mentioning ".exe" (in any case) decides the result: the target itself if it exists, then
        /// its full file name if that exists, otherwise the name joined to the batch file's folder
        /// without checking that it exists. Returns "" after showing a warning when no such line
        /// exists or reading fails.
        /// </summary>
        private string GetBatTarget(string executablePath)
        {
            if (!FileUtils.IsBatOrCmd(executablePath))
            {
                return executablePath;
            }

            try
            {
                var lines = File.ReadAllLines(executablePath);
                if (!lines.Any())
                {
                    // Throwing sends an empty file through the same logging and warning path as a
                    // read error.
                    throw new Exception("the file is empty");
                }

                foreach (var line in lines)
                {
                    if (!line.ToLower().Contains(".exe"))
                    {
                        continue;
                    }
                    var targetBat = FileUtils.GetCmdTarget(line);
                    if (File.Exists(targetBat))
                    {
                        return targetBat;
                    }

                    targetBat = FileUtils.GetFullFileName(targetBat);
                    if (File.Exists(targetBat))
                    {
                        return targetBat;
                    }

                    var path = Path.GetDirectoryName(executablePath);

                    // Combine keeps targetBat as it is when it is already rooted.
                    return path != null ? Path.Combine(path, targetBat) : targetBat;
                }
                
            }
            catch (Exception ex)
            {
                Log.Error(LogModule.Games, string.Format("Can't get game path from \"{0}\", error = {1}", executablePath, ex.Message));
            }

            // The localized text has its "\n" sequences replaced with CRLF, and the batch file
            // path is placed into it as {0}.
            MessageBox.Show(string.Format((Text.GameNotFoundBat).Replace ("\\n","\r\n"), executablePath), Text.DalrotiaGameBooster, MessageBoxButton.Ok, MessageBoxImage.Warning);

            return "";
        }

        /// <summary>
        /// Searches the game folder first, then the executable's own folder when it differs. If
        /// neither turns up a file, the method falls back to the executable, or the target it
        /// resolves to.
        /// </summary>
        private string GetGamePathIcon(Game game)
        {
            var result = FindGameIcon(game.Name, game.FolderPath);
            if (string.IsNullOrEmpty(result) && game.FolderPath != Path.GetDirectoryName(game.ExecutablePath))
            {
                result = FindGameIcon(game.Name, Path.GetDirectoryName(game.ExecutablePath));
            }

            if (string.IsNullOrEmpty(result))
            {
                result = this.GetTarget(game.ExecutablePath);
            }

            return result;
        }

        /// <summary>
        /// Scans all .ico files and then all .lnk files under the folder, including subfolders. The
        /// first candidate is kept as a fallback, and the first one whose file name contains the
        /// game name (ignoring case) wins. For example, with "setup.ico" then "foo.ico" and name
        /// "Foo", the result is foo.ico. Returns "" when the folder is missing or the scan throws.
        /// </summary>
        private string FindGameIcon(string name, string location)
        {
            var iconPath = string.Empty;
            try
            {
                if (Directory.Exists(location))
                {
                    var candidates = Directory.GetFiles(location, "*.ico", SearchOption.AllDirectories)
                        .Concat(Directory.GetFiles(location, "*.lnk", SearchOption.AllDirectories));
                    foreach (string fileName in candidates)
                    {
                        if (string.IsNullOrEmpty(iconPath))
                        {
                            iconPath = fileName;
                        }

                        if (!string.IsNullOrEmpty(name) && new FileInfo(fileName).Name.ToLower().Contains(name.ToLower()))
                        {
                            iconPath = fileName;
                            break;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Error(LogModule.Games, string.Format("Unable to find game icon for {0}: {1}", name, ex.Message));
            }
            return iconPath;
        }
        
        /// <summary>
        /// Turns a picked path into the file to take an icon from. Executables come back unchanged,
        /// shortcuts are resolved to their target, and batch files go through GetBatTarget.
        /// </summary>
        private string GetTarget(string executablePath)
        {
            // Don't want to run the executable here
            if (executablePath.EndsWith(".exe", StringComparison.InvariantCultureIgnoreCase))
            {
                return executablePath;
            }
            if (FileUtils.IsShortcut(executablePath))
            {
                var shell = new WshShell();
                var shortCutData = (IWshShortcut)shell.CreateShortcut(executablePath);
                var targetPath = shortCutData.TargetPath;

                if (!FileUtils.FileExistsEnv(targetPath))
                {
                    // A target that can't be found as given is tried relative to the working
                    // directory, then with the 64-bit adjustment. If that still fails, the
                    // shortcut path itself is returned.
                    targetPath = Path.Combine(shortCutData.WorkingDirectory, targetPath);
                    if (!File.Exists(targetPath))
                    {
                        targetPath = FileUtils.Adjust64Path(targetPath);
                        if (!File.Exists(targetPath))
                        {
                            return executablePath;
                        }
                    }
                }
                // The resolved target passes through GetBatTarget, so a shortcut to a batch file
                // ends at the executable it starts; any other target comes back unchanged.
                return GetBatTarget(targetPath);
            }
            return GetBatTarget(executablePath);
        }

        private void HandleBoostError(BoostError error, Game game)
        {
            // the message is not shown for now.
        }
        
        /// <summary>
        /// Runs once per instance. It compares the number of GameEntry items with the count
        /// returned by a fresh GetGames(true) call, and rebuilds the list when the two differ.
        /// </summary>
        private void SearchNewGames()
        {
            if (_searchedNewGames)
            {
                return;
            }
            _searchedNewGames = true;

            TaskFactory.Start("SearchNewGames", () =>
            {
                int count = 0;
                if (Items != null)
                {
                    count = Items.Count(item => item is GameEntry);
                }
                var response = Container.Resolve<IGameService>().GetGames(true);

                if (response.Response == EResponse.Success && response.Games.Count != count)
                {
                    RecreateItemList();
                }
            });
        }

        /// <summary>
        /// Each feature's availability is fetched from LicenseService on first use and then served
        /// from the cache until InitLicensedFeatures clears it. Any value other than Yes counts as
        /// unavailable. With showUpgradeNow set, a negative result also runs ProBadgeCommand.
        /// </summary>
        private bool IsFeaturedEnabled(LicenseFeature feature, bool showUpgradeNow = false)
        {
            if (!this._licensedFeatures.ContainsKey(feature))
            {
                this._licensedFeatures.Add(feature, LicenseService.GetFeature(new LicenseFeatureArgs { Feature = feature }).Available);
            }

            if (this._licensedFeatures[feature] == LicenseFeatureAvailable.Yes)
            {
                return true;
            }
            else
            {
                if (showUpgradeNow)
                    ProBadgeCommand.Execute(null);

                return false;
            }
        }

        private void InitLicensedFeatures()
        {
            // Emptying the cache makes the next IsFeaturedEnabled call ask LicenseService again.
            this._licensedFeatures.Clear();
        }

        private bool _showBoostProgress;

        /// <summary>
        /// Shown when PreGameBoosting arrives and hidden when PreGameBoosted arrives.
        /// </summary>
        public bool ShowBoostProgress
        {
            get
            {
                return this._showBoostProgress;
            }
            set
            {
                this._showBoostProgress = value;
                Update("ShowBoostProgress");
            }
        }

        private bool _isBoosted;
        /// <summary>
        /// Set by the Initialized and PreGameBoostFailure states, and cleared by Restored and
        /// CancelCommand.
        /// </summary>
        public bool IsBoosted
        {
            get { return _isBoosted; }
            set
            {
                _isBoosted = value;
                Update("IsBoosted");
            }
        }

        private bool _isStarted;

        /// <summary>
        /// Set when a start is requested. It is cleared by a failed start after boost, by Restored,
        /// and by CancelCommand.
        /// </summary>
        public bool IsStarted
        {
            get { return _isStarted; }
            set
            {
                _isStarted = value;
                Update("IsStarted");
            }
        }

        private bool _isRestoring;

        public bool IsRestoring
        {
            get { return _isRestoring; }
            set
            {
                _isRestoring = value;
                Update("IsRestoring");
            }
        }

        private bool _isRunning;
        public bool IsRunning
        {
            get { return _isRunning; }
            set
            {
                _isRunning = value;
                Update("IsRunning");
            }
        }

        private bool _isBoosting;

        public bool IsBoosting
        {
            get
            {
                return this._isBoosting;
            }
            set
            {
                this._isBoosting = value;
                this.Update("IsBoosting");
            }
        }

        private bool _startGameAfterBoost;
        /// <summary>
        /// The setter also saves "1" or "0". OnShowView loads the saved value into the field
        /// directly, and Boost switches the option off whenever a boost doesn't end in a started
        /// game.
        /// </summary>
        public bool StartGameAfterBoost
        {
            get { return _startGameAfterBoost; }
            set
            {
                _startGameAfterBoost = value;
                Update("StartGameAfterBoost");
                SettingsService.SetValue(new SettingsSetArgs { Section = SettingsSections.UserInterface, Key = "StartGameAfterBoost", Value = (value ? "1" : "0") });
            }
        }

        private bool _isCancelling;

        public bool IsCancelling
        {
            get
            {
                return _isCancelling;
            }
            set
            {
                _isCancelling = value;
                Update("IsCancelling");
            }
        }

        /// <summary>
        /// Boostable states read once from BoostStateService on the first OnShowView.
        /// </summary>
        public List<BoostableState> BoostSteps { get; set; }

        private bool _ramDiskExplanationDlgVisible;
        public bool RAMDiskExplanationDlgVisible
        {
            get { return _ramDiskExplanationDlgVisible; }
            set
            {
                _ramDiskExplanationDlgVisible = value;
                Update("RAMDiskExplanationDlgVisible");
            }
        }

        private Game _selectedGame;
        /// <summary>
        /// The game that the explanation dialog and ProBadgeCommand act on. The setter also raises
        /// IsGameSelected, because that property is computed from this one.
        /// </summary>
        public Game SelectedGame
        {
            get { return _selectedGame; }
            set
            {
                _selectedGame = value;
                Update("SelectedGame");
                Update("IsGameSelected");
            }
        }

        public bool IsGameSelected
        {
            get 
            {
                return SelectedGame != null;
            }
        }

        private bool _dontShowClosingAppsWarning;
        /// <summary>
        /// Loaded from settings by BoostCommand before the warning appears. ProceedClosingApps
        /// saves the suppression when this is true.
        /// </summary>
        public bool DontShowClosingAppsWarning
        {
            get
            {
                return _dontShowClosingAppsWarning;
            }
            set
            {
                _dontShowClosingAppsWarning = value;
                this.Update("DontShowClosingAppsWarning");
            }
        }

        public bool RamDiskFeatureEnabled
        {
            get
            {
                // Goes through the cached check, so the value can lag behind a license change
                // until OnShowView clears the cache.
                return this.IsFeaturedEnabled(LicenseFeature.RamDisk);
            }
        }
    }
}
