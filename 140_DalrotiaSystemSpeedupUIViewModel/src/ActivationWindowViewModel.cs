/*
 * Drives the license activation dialog. It prefills email and code from a stored paid license and
 * runs activation on a background task when the user clicks. The outcome is published through
 * indexer-backed values that the view binds to. ActivateNow calls ActivateLicenseCode off the UI
 * thread, then goes back through the container's Dispatcher to set the result text, icon, color
 * and flags, and sends a license refresh message. Once ActivationSuccessful is true, the same
 * command closes the dialog instead, through the main window view model's close command.
 */
using System;
using System.Windows.Input;
using Dalrotia.SystemSpeedup.Infrastructure.Presentation;
using Dalrotia.SystemSpeedup.Core.Services.Interface;
using Dalrotia.SystemSpeedup.UI.Common;
using Dalrotia.SystemSpeedup.UI.ViewModels.Utilities;
using System.Windows.Threading;
using Microsoft.Practices.Unity;
using DlgResources = Dalrotia.SystemSpeedup.UI.Resources.Text;
using Dalrotia.SystemSpeedup.UI.Resources.Text;


namespace Dalrotia.SystemSpeedup.UI.ViewModels
{
    public class ActivationWindowViewModel : ViewModel
    {
        /// <summary>
        /// Runs once the container is injected. Both flags are set to false before the license
        /// lookup, so the (bool) casts in ActivateNowText and ActivateNow have a value to unbox.
        /// </summary>
        protected override void OnContainerSet()
        {
            base.OnContainerSet();
            this["ActivationDone"] = false;
            this["ActivationSuccessful"] = false;
            UpdateLicenseInformation();
        }

        public void UpdateLicenseInformation()
        {
            var license = LicenseService.GetLicense();
            // Only a paid license, valid or expired, prefills the form. A null license or any
            // other kind clears both fields to empty strings.
            if (license != null && (License.ValidPaid(license) || License.ExpiredPaid(license)))
            {
                // On a paid license, a null email or code leaves the earlier field value in place
                // instead of overwriting it.
                if (license.Email != null)
                {
                    this["Email"] = license.Email;
                }
                if (license.Code != null)
                {
                    this["Code"] = license.Code;
                }
                
            }
            else
            {
                this["Email"] = "";
                this["Code"] = "";
            }
        }

        /// <summary>
        /// The button caption changes to OK after a successful activation, which matches
        /// ActivateNow switching to closing the dialog.
        /// </summary>
        public string ActivateNowText 
        {
            get
            {
                if ((bool)this["ActivationSuccessful"])
                    return Dalrotia.SystemSpeedup.UI.Resources.Text.Localization.OK;
                else
                    return Dalrotia.SystemSpeedup.UI.Resources.Text.Localization.ActivateNow;
            }
        }

        public object Texts
        {
            get { return Container.Resolve<Localization>(); }
        }

        /// <summary>
        /// These services are filled in by Unity property injection when the container builds this
        /// view model.
        /// </summary>
        [Dependency]
        public ILicenseService LicenseService { get; set; }

        [Dependency]
        public ISettingsService SettingsService { get; set; }

        [Dependency]
        public IMixpanelService MixpanelService { get; set; }
            

        public ICommand ActivateNow
        {
            get
            {
                // The second delegate returns true, so the command can always run, whatever the
                // field contents are.
                return GetCommand("ActivateNow",
                    () =>
                    {
                        if ((bool)this["ActivationSuccessful"])
                        {
                            if (CloseActivationDialogCommand.CanExecute(null))
                                CloseActivationDialogCommand.Execute(null);
                        }
                        else
                        {
                            // Clearing the done flag and the result visuals first hides the
                            // previous outcome while the new attempt runs.
                            this["ActivationDone"] = false;
                            this["ActivationResultText"] = "";
                            this["ActivationResultIcon"] = "";
                            // Activation runs on a named background task so the service call does
                            // not block the UI thread. Email and code are read from the indexer
                            // inside the task.
                            Core.Common.Library.TaskFactory.Start("ActivateLicenseTask", () =>
                            {
                                MixpanelService.SendClickEvent(new MixpanelSendEventArgs
                                {
                                    Section = "license activate"
                                });
                                // The result is 0 on success, the service's code on failure, or -1
                                // when the service returns null or throws.
                                var activationResult = ActivateLicenseCode((string)this["Email"], (string)this["Code"]);

                                // The indexer values are bound to the view, so the results are
                                // written back on the Dispatcher's thread.
                                Container.Resolve<Dispatcher>().Invoke(new Action(() =>
                                {
                                    this["ActivationResultText"] = ReturnValueToString(activationResult);
                                    // Icon and color depend only on whether the code is 0. For
                                    // example, code 7 gets the same icon and color as -1, and only
                                    // the text tells them apart.
                                    this["ActivationResultIcon"] = activationResult == 0 ? "\uE021" : "\uE025";
                                    this["ActivationResultIconColor"] = activationResult == 0 ? "#409501" : "#FE8809";
                                    this["ActivationSuccessful"] = activationResult == 0;

                                    // The refresh message is sent whether or not activation
                                    // succeeded, so other listeners reload the license settings
                                    // either way.
                                    Messenger.Default.Send(new RefreshSettingsMessage(RefreshSettingsMessageName.License));

                                    // This is set last, so anything watching ActivationDone finds
                                    // the text, icon and success flag already filled in.
                                    this["ActivationDone"] = true;

                                }));
                            });
                        }
                    },
                    () => true
                );
            }
        }

        /// <summary>
        /// Records a buy click event, then opens the purchase page through ProductUrl using this
        /// container.
        /// </summary>
        public ICommand BuyOnline
        {
            get
            {
                return GetCommand("BuyOnline",
                    () =>
                    {
                        MixpanelService.SendClickEvent(new MixpanelSendEventArgs
                        {
                            Section = "buynow"
                        });
                        ProductUrl.OpenBuyUrl(Container);
                    }
                 );
            }
        }

        /// <summary>
        /// Reduces the activation call to an int. It returns the service's ReturnValue, or -1 for a
        /// null result or any exception, so service exceptions do not escape into the background
        /// task.
        /// </summary>
        int ActivateLicenseCode(string email, string code)
        {
            try
            {
                var activationCode = LicenseService.Activate(new LicenseActivateArgs
                {
                    Email = email,
                    Code = code
                });

                if (activationCode != null)
                    return activationCode.ReturnValue;
                else
                    return -1; //internal error

            }
            catch (Exception)
            {
                return -1; //internal error
            }
        }

        /// <summary>
        /// Maps an activation code to localized text. Codes not listed, including -1, fall through
        /// to the unknown-error message.
        /// </summary>
        string ReturnValueToString(int returnValue)
        {
            switch (returnValue)
            {
                case 0:
                    return DlgResources.Localization.LicenseActivationSuccess;

                case 1:
                    // Some codes join two resources with a space. For example, 1 gives the Error1
                    // text, a space, then the Error2 text.
                    return DlgResources.Localization.LicenseActivationError1 + " " + DlgResources.Localization.LicenseActivationError2;

                case 7:
                    return DlgResources.Localization.LicenseActivationError7;

                case 8:
                    return DlgResources.Localization.LicenseActivationError8;

                case 9:
                    return DlgResources.Localization.LicenseActivationError9;

                case 11:
                    return DlgResources.Localization.LicenseActivationError11;

                case 12:
                    return DlgResources.Localization.LicenseActivationError12;

                case 13:
                    return DlgResources.Localization.LicenseActivationError13 + " " + DlgResources.Localization.LicenseActivationTryLater;

                // Code 14 produces the same combined text as 13.
                case 14:
                    return DlgResources.Localization.LicenseActivationError13 + " " + DlgResources.Localization.LicenseActivationTryLater;

                case 15:
                    return DlgResources.Localization.LicenseActivationError15;

                case 101:
                    // Code 101 shows the service's raw error detail. If that detail mentions TLS
                    // 1.0, it is replaced with a connect-failed message, a try-later hint and, on
                    // a new line, the TLS setting hint.
                    string error = LicenseService.GetActivationErrorDetails().Error;
                    if (error.Contains("TLS 1.0"))
                    {
                        error = DlgResources.Localization.ActivationConnectFailed + " " + DlgResources.Localization.TryAgainLater +
                            "\r\n" + DlgResources.Localization.CheckUseTLS;
                    }
                    return error;

                case 102:
                    return DlgResources.Localization.LicenseActivationInvalidConnection;

                // Codes 102 and 104 both map to the invalid-connection message.
                case 104:
                    return DlgResources.Localization.LicenseActivationInvalidConnection;

                case 112:
                    return DlgResources.Localization.LicenseExpiredLicenseEnded;

                case 113:
                    return DlgResources.Localization.LicenseActivationError113;

                case 114:
                    return DlgResources.Localization.LicenseActivationError114;

                default:
                    return DlgResources.Localization.LicenseActivationUnknownError;

            }
        }

        public ICommand CloseActivationDialogCommand
        {
            get
            {
                return GetCommand(
                    "CloseActivationDialogCommand",
                    (() =>
                    {
                        // The main window view model is looked up by the name MainWindowViewModel.
                        // If no such registration exists, the command does nothing.
                        if(Container.IsRegistered<object>("MainWindowViewModel"))
                        {
                            MainWindowViewModel mainWindowViewModel = Container.Resolve<MainWindowViewModel>("MainWindowViewModel");
                            if (mainWindowViewModel.CloseActivationDialogCommand.CanExecute(null))
                                mainWindowViewModel.CloseActivationDialogCommand.Execute(null);
                        }
                    })
                    );
            }
        }

        public void OnDialogClose()
        {
            // Resetting both flags turns the caption back to the activate text, and the next
            // ActivateNow click tries activation again instead of closing.
            this["ActivationDone"] = false;
            this["ActivationSuccessful"] = false;
        }

        public bool CanActivateNow
        {
            get
            {
                return true;
            }
        }
    }
}
