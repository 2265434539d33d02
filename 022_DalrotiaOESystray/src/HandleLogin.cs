/*
 * Runs the sign-in popup. ShowLogin loads a localized login page into the popup, binds click and
 * key handlers to page elements by id, and opens it. A login click or an Enter key press first
 * checks that both fields are filled and that the email parses, then calls RegisterDevice on the
 * communicator proxy. A result of Ok closes the popup and, if the proxy is connected, dispatches a
 * logged-in message; any other result, or an exception, shows a matching error text inside the
 * page. Close releases the popup, and IsClosed reports true from then on.
 */
#define CODE_ANALYSIS

using System;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Windows.Forms;
using Dalrotia.OE.Communicator.Interface;
using Dalrotia.OE.MiniGui;
using Dalrotia.OE.Systray.Interfaces;
using Dalrotia.OE.Systray.Properties;
using Dalrotia.OE.WinCore;
using Dalrotia.OE.WinCore.Interface;
using Dalrotia.OE.WinCore.Utility;

namespace Dalrotia.OE.Systray
{
    /// <summary>
    /// Serves one popup instance: the popup passed to the constructor is used until Close drops it.
    /// </summary>
    internal class HandleLogin : IHandleRequest
    {
        #region Constants & Variables

        /// <summary>
        /// Ids of elements in login.html. Handlers and value reads find elements by these ids, so
        /// they must match the page.
        /// </summary>
        internal const string EmailAddressInputFieldId = "email_address";
        internal const string PasswordInputFieldId = "password";
        internal const string LoginButtonId = "login_button";
        internal const string DismissButtonId = "dismiss_button";
        internal const string ForgotPasswordLinkId = "Forgot_Password";

        #region FCLive

        /// <summary>
        /// Ids of the error container and its text element, passed together to DisplayErrorMessage;
        /// HideErrorMessage needs only the container id.
        /// </summary>
        protected const string ErrorFieldId = "Error_field";
        protected const string ErrorTextFieldId = "Error_textField";

        #endregion FCLive

        #endregion Constants & Variables

        #region fields

        private readonly ICommunicatorClientProxy communicatorClientProxy;
        private readonly IUriLauncher uriLauncher;
        /// <summary>
        /// The logger is only created when a message is first logged.
        /// </summary>
        private readonly WinCore.Lazy<ILogger> logger = new WinCore.Lazy<ILogger>(LoggerFacade.GetCurrentClassLogger);

        /// <summary>
        /// Not readonly because Close sets it to null to mark the handler closed.
        /// </summary>
        private IMessagePopup messagePopup;

        #endregion

        public HandleLogin(IMessagePopup messagePopup, ICommunicatorClientProxy communicatorClientProxy, IUriLauncher uriLauncher)
        {
            this.messagePopup = messagePopup;
            this.communicatorClientProxy = communicatorClientProxy;
            this.uriLauncher = uriLauncher;
        }


        #region Methods

        /// <summary>
        /// The page is loaded before handlers are bound to its element ids, and the popup is opened
        /// last.
        /// </summary>
        public void ShowLogin()
        {

            // Update popup content and size
            messagePopup.LoadDocument(GetLoginPageUri());

            messagePopup.RegisterClickHandler(LoginButtonId, OnLoginButtonClicked);
            messagePopup.RegisterClickHandler(DismissButtonId, OnDismissButtonClicked);
            messagePopup.RegisterClickHandler(ForgotPasswordLinkId, OnForgotPasswordLinkClicked);
            // Enter in either input field or on the login button reaches OnKeyPressed, which runs
            // the same path as a login click.
            messagePopup.RegisterKeyPressHandler(EmailAddressInputFieldId, OnKeyPressed);
            messagePopup.RegisterKeyPressHandler(PasswordInputFieldId, OnKeyPressed);
            messagePopup.RegisterKeyPressHandler(LoginButtonId, OnKeyPressed);
            
            // Now open the popup at its center
            messagePopup.OpenWithAnimation();

            EventTracker.Instance.TrackEventAsync("MiniGUI Login Opened");
        }

        protected void OnKeyPressed(object sender, HtmlElementEventArgs e)
        {
            // Key code 13 is Enter (carriage return); any other key is left to the page.
            if (e.KeyPressedCode == 13)
            {
                // mimic press of Login button
                this.OnLoginButtonClicked(this, null);
            }
        }

        protected void OnLoginButtonClicked(object sender, HtmlElementEventArgs e)
        {
            // Checks run in order: empty fields stop here with a fill-in message, and a malformed
            // email stops at IsEmailAddressValid with a format message. Each check shows or hides
            // the error field itself.
            if (CheckFilledUserNameAndPassword())
            {
                string email = messagePopup.GetHtmlElementValue(EmailAddressInputFieldId);
                string password = messagePopup.GetHtmlElementValue(PasswordInputFieldId);

                if (IsEmailAddressValid(email))
                {
                    AuthenticationResult loginResult; 

                    try
                    {
                        // The wait cursor is shown while the blocking RegisterDevice call runs.
                        Cursor.Current = Cursors.WaitCursor;
                        loginResult = communicatorClientProxy.RegisterDevice(email, password);
                        Cursor.Current = Cursors.Default;
                    }
                    catch (Exception exc)
                    {
                        logger.Value.Debug(@"Connecting to backend with email and password failed: {0}", exc);
                        // An exception counts as Unknown, which TranslateToErrorMessage maps to
                        // the general error text.
                        loginResult = AuthenticationResult.Unknown;
                    }

                    if (AuthenticationResult.Ok == loginResult)
                    {
                        EventTracker.Instance.TrackEventAsync("MiniGUI Login Success");
                        messagePopup.CloseWithAnimation();

                        // Dispatched after the popup starts closing.
                        DispatchSuccessfullyLoggedInMessage();
                    }
                    else
                    {
                        EventTracker.Instance.TrackEventAsync("MiniGUI Login Error");
                        logger.Value.Debug(@"Connecting to backend with email and password failed with result: {0}", loginResult);
                        string errorMsg = TranslateToErrorMessage(loginResult);
                        
                        messagePopup.DisplayErrorMessage(ErrorFieldId, ErrorTextFieldId, errorMsg);
                    }
                }
            }
        }

        private void DispatchSuccessfullyLoggedInMessage()
        {
            // A command message goes to the session of the SID from GetLoggedOnUserSid; nothing is
            // sent when the proxy is not connected.
            if (communicatorClientProxy.IsConnectedToCommunicator)
            {
                WinCore.Interface.Message m = new WinCore.Interface.Message(new WinCore.Interface.Message.MessageCommand("SYSTRAY.SUCCESSFULLY_LOGGED_IN"));
                communicatorClientProxy.DispatchMessage(m, SessionUtils.GetLoggedOnUserSid());
            }
        }

        protected void OnDismissButtonClicked(object sender, HtmlElementEventArgs e)
        {
            // Tracks the dismissal, then closes; a later Close does nothing because the popup
            // reference is already null.
            EventTracker.Instance.TrackEventAsync("MiniGUI Login Closed");
            Catch.All(Close);
        }

        public void OnForgotPasswordLinkClicked(object sender, HtmlElementEventArgs e)
        {
            // The link is cut from the clicked element's outer HTML rather than read from the DOM.
            // Only an absolute URI is opened; anything else, including the empty string returned
            // when there is no href, is logged as an error.
            var forgotPasswordLink = this.GetForgotPasswordLink(((HtmlElement)sender).OuterHtml);
            Uri link;
            if (Uri.TryCreate(forgotPasswordLink, UriKind.Absolute, out link))
            {
                this.uriLauncher.OpenSecure(link);
            }
            else
            {
                logger.Value.Error("The forgot password link is not a valid URI ({0})", forgotPasswordLink);
            }
        }

        protected string GetForgotPasswordLink(string htmlElement)
        {
            const string HrefKeyWord = "href=";

            var indexOfHref = htmlElement.IndexOf(HrefKeyWord);

            if (indexOfHref == -1)
            {
                return string.Empty;
            }

            // The string is cut from the href attribute up to the closing quote of its value.

            const int NumberOfCommasInValue = 2;
            var indexOfEndOfHref = htmlElement.IndexOf("\"", indexOfHref + HrefKeyWord.Length + NumberOfCommasInValue);

            // Length from the start of href= up to, but not including, the closing quote.
            var startIndexBeforeHrefAttributName = indexOfEndOfHref - indexOfHref;

            var hrefAttribute = htmlElement.Substring(indexOfHref, startIndexBeforeHrefAttributName);
            var hrefValue = hrefAttribute.Replace(HrefKeyWord + "\"", string.Empty);
            return hrefValue;
        }

        /// <summary>
        /// Example: culture de-DE gives pages\de-DE\login.html under the installation directory. If
        /// that file is missing, pages\en-US\login.html is used without checking that it exists.
        /// </summary>
        private Uri GetLoginPageUri()
        {
            string culture = OeProductInfo.Instance.Culture.Name;
            string localizedLoginPagePath = OeProductInfo.Instance.MakeFullPathInInstallationDirectory(@"pages\" + culture + @"\login.html");
            string fallbackLoginPagePath = OeProductInfo.Instance.MakeFullPathInInstallationDirectory(@"pages\en-US\login.html");

            if (!File.Exists(localizedLoginPagePath))
            {
                return new Uri(fallbackLoginPagePath);
            }

            return new Uri(localizedLoginPagePath);
        }

        #region FCLive

        #region Login inputs

        protected bool CheckFilledUserNameAndPassword()
        {
            // The password field is checked only when the email field passes, because &&
            // short-circuits.
            var areInputsFilled = messagePopup.CheckInputFieldFilled(EmailAddressInputFieldId) && messagePopup.CheckInputFieldFilled(PasswordInputFieldId);

            if (!areInputsFilled)
            {
                messagePopup.DisplayErrorMessage(ErrorFieldId, ErrorTextFieldId, ResourcesEvreBexSystray.EmailAndPasswordIsNotFilled);
            }
            else
            {
                // On success, any error shown earlier is hidden so that a stale message does not
                // remain.
                messagePopup.HideErrorMessage(ErrorFieldId);
            }

            return areInputsFilled;
        }

        protected bool IsEmailAddressValid(string emailAddress)
        {
            try
            {
                new System.Net.Mail.MailAddress(emailAddress);
                messagePopup.HideErrorMessage(ErrorFieldId);
                return true;
            }
            catch
            {
                messagePopup.DisplayErrorMessage(ErrorFieldId, ErrorTextFieldId, ResourcesEvreBexSystray.InvalidEmailFormat);
                return false;
            }
        }

        #endregion Login inputs

        /// <summary>
        /// Two credential results share one message. Every other result, including the Unknown set
        /// after an exception, gets the general error.
        /// </summary>
        private string TranslateToErrorMessage(AuthenticationResult result)
        {
            switch (result)
            {
                case AuthenticationResult.DeviceAlreadyRegistered:
                    {
                        return ResourcesEvreBexSystray.DeviceAlreadyRegistered;
                    }

                case AuthenticationResult.InvalidUserOrPassword:
                case AuthenticationResult.WrongUserOrPassword:
                    {
                        return ResourcesEvreBexSystray.WrongCredentials;
                    }

                case AuthenticationResult.IndeterminateOfflineScenario:
                    {
                        return ResourcesEvreBexSystray.NetworkProblem;
                    }

                default:
                    {
                        return ResourcesEvreBexSystray.GeneralError;
                    }
            }
        }

        #endregion FCLive

        /// <summary>
        /// The close animation runs only if the popup is visible, but the reference is dropped
        /// either way.
        /// </summary>
        public void Close()
        {
            if (messagePopup != null)
            {
                if (messagePopup.IsVisible)
                {
                    messagePopup.CloseWithAnimation();
                }

                messagePopup = null;
            }
        }

        public bool IsClosed()
        {
            // True after Close, or while the popup is hidden.
            return null == messagePopup || !messagePopup.IsVisible;
        }

        #endregion Methods
    }
}
