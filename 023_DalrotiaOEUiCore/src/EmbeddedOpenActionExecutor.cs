/*
 * Carries out an "embedded" open action by showing a URI either in a separate embedded web browser
 * window or in the launcher main window, chosen by the action's ExternalWindow flag. Arguments are
 * checked first in general and then for the chosen branch, so each branch only reads values
 * already verified as non-null. Window work is marshaled onto the UI thread through
 * UiThreadHelper.
 */
using Dalrotia.OE.WinCore;
using Dalrotia.OE.WinCore.Interface;
using System;

namespace Dalrotia.OE.UiCore
{
    public class EmbeddedOpenActionExecutor : IOpenActionExecutor
    {
        private readonly ILauncherMainWindow launcherMainWindow;
        private readonly IEmbeddedWebBrowserWindowsManager embeddedWebBrowserWindowsManager;
        private readonly IUriHandler uriHandler;

        public EmbeddedOpenActionExecutor(ILauncherMainWindow launcherMainWindow, IEmbeddedWebBrowserWindowsManager embeddedWebBrowserWindowsManager, IUriHandler uriHandler)
        {
            this.launcherMainWindow = launcherMainWindow;
            this.embeddedWebBrowserWindowsManager = embeddedWebBrowserWindowsManager;
            this.uriHandler = uriHandler;
        }

        public void Execute(OpenActionData openActionData)
        {
            ValidateArguments(openActionData);
            // ValidateArguments must run before this check, because it is what guarantees that
            // openActionData and its Value are non-null.
            if (openActionData.Value.ExternalWindow)
            {
                ValidateArgumentsForOpeningExternalWindow(openActionData);
                OpenInEmbeddedWebBrowserWindow(openActionData);
            }
            else
            {
                ValidateArgumentsForOpeningLauncherMainWindow(openActionData);
                OpenInLauncherMainWindow(openActionData);
            }
        }

        private void OpenInEmbeddedWebBrowserWindow(OpenActionData openActionData)
        {
            // The Uri is built on the calling thread, so a malformed address throws here before
            // anything is scheduled on the UI thread.
            var uri = new Uri(openActionData.Value.Uri);
            UiThreadHelper.InvokeFromActiveWindow(
                () => embeddedWebBrowserWindowsManager.Show(uri, uriHandler, openActionData.Value.ExternalWindowId, openActionData.Value.ExternalWindowPosition)
            );
        }

        private void OpenInLauncherMainWindow(OpenActionData openActionData)
        {
            // The literal %home% is matched case-insensitively and handled before environment
            // expansion, so it navigates home instead of being treated as a path.
            if (openActionData.Value.Path.Equals("%home%", StringComparison.InvariantCultureIgnoreCase))
            {
                launcherMainWindow.NavigateHome(true);
                if (!launcherMainWindow.IsVisible)
                {
                    UiThreadHelper.InvokeUiThread(launcherMainWindow.Show);
                }

                return;
            }

            // Environment variables are expanded first, so a path such as
            // %ProgramFiles%\app\page.html becomes an absolute path that Uri can parse.
            var uri = new Uri(Environment.ExpandEnvironmentVariables(openActionData.Value.Path));
            if (launcherMainWindow.LoadedUri == null ||
                Uri.Compare(
                    launcherMainWindow.LoadedUri,
                    uri,
                    UriComponents.Path,
                    UriFormat.Unescaped,
                    StringComparison.InvariantCulture) != 0)
            {
                launcherMainWindow.Navigate(uri, true, true, true);
            }
            else
            {
                launcherMainWindow.Navigate(uri, true, false, true);
            }

            if (!launcherMainWindow.IsVisible)
            {
                UiThreadHelper.InvokeUiThread(launcherMainWindow.Show);
            }
        }

        private void ValidateArgumentsForOpeningLauncherMainWindow(OpenActionData openActionData)
        {
            ArgumentValidator.VerifyNotNull(openActionData.Value.Path, "openActionData.Value.Path");
        }

        private void ValidateArgumentsForOpeningExternalWindow(OpenActionData openActionData)
        {
            ArgumentValidator.VerifyNotNull(openActionData.Value.ExternalWindowId, "openActionData.Value.ExternalWindowId");
            ArgumentValidator.VerifyNotNull(openActionData.Value.Uri, "openActionData.Value.Uri");
        }

        private void ValidateArguments(OpenActionData openActionData)
        {
            ArgumentValidator.VerifyNotNull(openActionData, nameof(openActionData));
            // Type is lower-cased before the comparison, so "Embedded" and "EMBEDDED" are accepted
            // as well.
            ArgumentValidator.Verify(openActionData.Type, s => s.ToLower() == "embedded", "openActionData.Type", "Wrong open action type.");
            ArgumentValidator.VerifyNotNull(openActionData.Value, "openActionData.Value");
        }
    }
}
