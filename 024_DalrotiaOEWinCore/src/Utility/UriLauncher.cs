/*
 * Opens a URI in a given browser executable only after two checks. OpenSecure first requires HTTPS
 * or a test or acceptance target, and Open then requires an http or https scheme. Only then is the
 * browser process started with the absolute URI. Each refusal, and any failed process start, is
 * logged as a warning instead of being thrown.
 */
namespace Dalrotia.OE.WinCore.Utility
{
    using System;

    using Dalrotia.OE.WinCore.Extensions;
    using Dalrotia.OE.WinCore.Interface;

    public class UriLauncher : IUriLauncher
    {
        private readonly IProcessController processController;

        /// <summary>
        /// The logger is resolved on first use, so constructing a launcher does not fetch one.
        /// </summary>
        private readonly Lazy<ILogger> logger =
            new Lazy<ILogger>(LoggerFacade.GetCurrentClassLogger);

        public UriLauncher(IProcessController processController)
        {
            this.processController = processController;
        }

        public void OpenSecure(string browserPath, Uri uriToOpen)
        {
            if (!IsSecureToOpen(uriToOpen))
            {
                this.logger.Value.Warn(
                    "The given Uri {0} won't be opened, because it is not secure to do.",
                    uriToOpen.AbsoluteUri);

                return;
            }

            this.Open(browserPath, uriToOpen);
        }

        private void Open(string browserPath, Uri uriToOpen)
        {
            if (this.CanBeOpenedInBrowser(uriToOpen))
            {
                try
                {
                    // Exceptions from starting the process are caught and logged, so a failed
                    // launch does not reach the caller.
                    this.processController.Start(browserPath, uriToOpen.AbsoluteUri);
                }
                catch (Exception exception)
                {
                    this.logger.Value.Warn(
                        "Unable to open the Uri ({0}) in the browser ({1}): {2} ",
                        uriToOpen.AbsoluteUri,
                        browserPath,
                        exception.Message);
                }
            }
            else
            {
                this.logger.Value.Warn(
                    "The given Uri {0} is not suppossed to be opened in the browser.",
                    uriToOpen.AbsoluteUri);
            }
        }

        private bool CanBeOpenedInBrowser(Uri uri)
        {
            return uri.Scheme == Uri.UriSchemeHttp
                   || uri.Scheme == Uri.UriSchemeHttps;
        }

        private bool IsSecureToOpen(Uri uri)
        {
            // Plain http gets through only via the test or acceptance checks. A URI with another
            // scheme that passes them is still rejected later by CanBeOpenedInBrowser.
            return uri.Scheme == Uri.UriSchemeHttps
                   || uri.PointsToTestEnvironment() || uri.PointsToAcceptanceEnvironment();
        }
    }
}
