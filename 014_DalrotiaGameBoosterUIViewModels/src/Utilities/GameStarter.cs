/*
 * Wraps the boost, restore, start and license checks that a view model needs around services
 * resolved from a Unity container, and turns boost failures into user dialogs. A caller first runs
 * BoostGame, which stores the service's error in LastError and applies default handling.
 * ConfirmContinue then reads LastError to decide whether to prompt, so it only reflects the most
 * recent BoostGame call. StartGame and RestoreGame hand their work to TaskFactory.Start, and every
 * dialog is marshalled onto the WPF dispatcher so that it can be raised from that background work.
 */
namespace Dalrotia.GameBooster.UI.ViewModels.Utilities
{
    using System;
    using System.Windows;
    using Dalrotia.GameBooster.Core.CommonUtils;
    using Dalrotia.GameBooster.Core.Contracts;
    using Dalrotia.GameBooster.UI.Common;

    using Microsoft.Practices.Unity;
    using MessageBoxButton = Dalrotia.GameBooster.UI.Common.MessageBoxButton;
    using MessageBoxImage = Dalrotia.GameBooster.UI.Common.MessageBoxImage;
    using Text = Dalrotia.GameBooster.UI.Resources.Text.Localization;

    public class GameStarter
    {
        /// <summary>
        /// Error from the latest BoostGame call, whether it succeeded or not; ConfirmContinue
        /// switches on it.
        /// </summary>
        public BoostError LastError { get; private set; }

        private readonly ILicenseServiceHost _licenseService;
        private readonly ISettingsService _settingsService;
        private readonly IMessageBox _messageBox;
        private readonly IBoostService _boostService;
        private readonly IBoostStateService _boostStateService;
        private readonly IRamDiskService _ramDiskService;

        /// <summary>
        /// All six services are resolved once here, so the container must already hold a
        /// registration for each before construction.
        /// </summary>
        public GameStarter(IUnityContainer container)
        {
            _licenseService = container.Resolve<ILicenseServiceHost>();
            _settingsService = container.Resolve<ISettingsService>();
            _messageBox = container.Resolve<IMessageBox>();
            _boostService = container.Resolve<IBoostService>();
            _boostStateService = container.Resolve<IBoostStateService>();
            _ramDiskService = container.Resolve<IRamDiskService>();
        }

        /// <summary>
        /// The ram disk service is consulted only when the UseRamDisk feature reports Success and
        /// the game has UseRamDisk set; in every other case the result is true.
        /// </summary>
        private bool CanCreateRamDisk(Game game)
        {
            var licenseResponse = _licenseService.GetFeature(new LicenseFeatureArgs
            {
                Feature = LicenseFeature.UseRamDisk,
            });

            if (licenseResponse.Available != LicenseFeatureAvailable.Success)
            {
                return true;
            }

            return game.UseRamDisk
                       ? _ramDiskService.CanCreateRamDisk(new RamDiskArgs.CreateRamDiskArgs
                       {
                           Game = game
                       }).Response == EResponse.Success
                       : true;
        }

        /// <summary>
        ///   Shows a dialog if the error require confirmation by the user
        /// </summary>
        /// <returns>
        ///   True if the error does not need confirmation
        /// </returns>
        public bool ConfirmContinue()
        {
            string msg;

            // Success returns at once with no dialog; every other value, including unlisted ones
            // through default, picks a localized message and goes on to the Yes/No prompt.
            switch (LastError)
            {
                case BoostError.Success:
                    return true;
                case BoostError.LoadDriverFailure:
                    msg = Text.BoostErrorCantLoadRamDiskDriver;
                    break;
                case BoostError.GameAlreadyLoaded:
                    msg = Text.BoostErrorGameIsAlreadyLoaded;
                    break;
                case BoostError.InvalidGameInfo:
                    msg = Text.BoostErrorInvalidGameInfo;
                    break;
                case BoostError.NotEnoughMemory:
                    msg = Text.BoostErrorNotEnoughMemory;
                    break;
                case BoostError.GameImageNotFound:
                    msg = Text.BoostErrorGameImageNotFound;
                    break;
                case BoostError.CantCreateImage:
                    msg = Text.BoostErrorCantCreateNewImage;
                    break;
                case BoostError.NoMountPoint:
                    msg = Text.BoostErrorCantGetMountPoint;
                    break;
                case BoostError.CopyFilesFailure:
                    msg = Text.BoostErrorCantCopyFilesToRamDisk;
                    break;
                case BoostError.DeviceCreateFailure:
                    msg = Text.BoostErrorCantCreateDevice;
                    break;
                default:
                    msg = Text.BoostErrorUnknown;
                    break;
            }

            // The format resource holds line breaks as a literal backslash followed by n, so these
            // are turned into CRLF before the error text is placed in the format's placeholder.
            msg = string.Format(
                Text.BoostErrorContinueFormat.Replace("\\n", "\r\n"),
                msg);
            // Starts false, so a null or non-Yes answer counts as do not continue; only an
            // explicit true returns true.
            bool? result = false;
            // Dispatcher.Invoke blocks until the UI thread has shown and closed the box, so result
            // is set before it is read below.
            Application.Current.Dispatcher.Invoke(() =>
            {
                result = _messageBox.Show(msg, Text.DalrotiaGameBooster, MessageBoxButton.YesNo, MessageBoxImage.Warning);
            });

            return result == true;
        }

        private void ShowGameNotStartedWarning()
        {
            Application.Current.Dispatcher.Invoke(() =>
            {
                _messageBox.Show(Text.GameNotStarted, Text.DalrotiaGameBooster, MessageBoxButton.OK, MessageBoxImage.Warning);
            });
        }

        /// <summary>
        ///   Executes the default error handler - for now it changes the use ram disk field for not enough memory
        /// </summary>
        /// <param name="error">
        ///   Error from the boost service
        /// </param>
        /// <param name="game">
        ///   The game that was boosted
        /// </param>
        /// <param name="errorAction">
        ///   Additional custom handlers for the boost service response
        /// </param>
        private void DefaultBoostErrorHandler(BoostError error, Game game, Action<BoostError, Game> errorAction)
        {
            // Only a memory shortage gets default handling: UseRamDisk is cleared on the caller's
            // game object. The null check covers the parameterless BoostGame overload, which
            // passes no game.
            if (error == BoostError.NotEnoughMemory)
            {
                if (game != null && game.UseRamDisk)
                {
                    game.UseRamDisk = false;
                }
            }

            // The caller's handler runs after the default change, so for NotEnoughMemory it
            // already sees UseRamDisk as false.
            errorAction?.Invoke(error, game);
        }

        #region public methods

        /// <summary>
        /// True only when BoostGames reports Success; any other availability value gives false.
        /// </summary>
        public bool HasValidLicense()
        {
            var licenseResponse = _licenseService.GetFeature(new LicenseFeatureArgs
            {
                Feature = LicenseFeature.BoostGames,
            });
            return licenseResponse.Available == LicenseFeatureAvailable.Success;
        }

        public bool StartGame(Game game, Func<Game, bool> startAction)
        {
            // startAction runs in the background and is not awaited, so the true returned below
            // only means the start was scheduled; a false from startAction is reported through a
            // warning dialog instead.
            TaskFactory.Start("StartAction", () =>
            {
                var isStarted = startAction(game);
                if (!isStarted)
                {
                    ShowGameNotStartedWarning();
                }
            });

            return true;
        }

        public void BoostGame(Game game, Action<BoostError, Game> errorAction = null)
        {
            // Runs synchronously on the calling thread, with the localized ShutdownBlockReason
            // passed along to the boost service.
            var result = _boostService.Boost(game, Text.ShutdownBlockReason);

            // Handlers run only on a non-success response, and they run before LastError is
            // updated.
            if (result.Response != EResponse.Success)
            {
                DefaultBoostErrorHandler(result.Error, game, errorAction);
            }

            // Set on every call, success included, so a later ConfirmContinue reflects this boost.
            LastError = result.Error;
        }

        public void BoostGame(Action<BoostError, Game> errorAction = null)
        {
            // With a null game, the default handler skips the UseRamDisk change and passes null to
            // errorAction.
            BoostGame((Game)null, errorAction);
        }

        public void RestoreGame(Game game)
        {
            // Returns at once; no result or failure from Restore reaches the caller.
            TaskFactory.Start("BoostServiceRestore", () =>
            {
                _boostService.Restore(game, false);
            });
        }

        #endregion
    }
}
