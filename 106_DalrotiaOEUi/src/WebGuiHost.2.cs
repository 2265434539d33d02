namespace Dalrotia.OE.Ui
{
    using System;
    using System.IO;
    using System.Reflection;
    using System.Windows.Forms;

    using Dalrotia.OE.UiCore;

    /// <summary>
    ///     Host for the web ui. With this host it is possilbe to render the new web frontend.
    ///     It handles the navigation (all requests to avad, application restart and so on)
    ///     and a deactive event that hides the hole user interface.
    /// </summary>
    public class WebGuiHost : BaseWebBrowserWindow
    {
        #region Public Properties

        /// <summary>
        ///     Gets the avd uri handler.
        /// </summary>
        public IUriHandler UriHandler => base.UriHandler;

        #endregion

        #region Methods

        /// <summary>
        ///     Deactive event that hides the hole user interface
        /// </summary>
        /// <param name="sender">
        /// the sending object
        /// </param>
        /// <param name="e">
        /// The event.
        /// </param>
        private void WebGuiHostDeactivate(object sender, EventArgs e)
        {
            // Only hides the window, so it and its loaded page are kept for the next show.
            this.Hide();
        }

        /// <summary>
        ///     Load all content after the instance is initialized.
        /// </summary>
        protected override void LoadContent()
        {
            // Moved off screen first, so the page can load before the window is shown.
            this.MoveOffScreen();

            // The folder comes from the assembly that called LoadContent, not this one, so
            // ui\index.html is looked up next to that caller.
            string callPath = new FileInfo(Assembly.GetCallingAssembly().Location).DirectoryName;
            // DirectoryName is null for a root path; then nothing is loaded and the window stays
            // blank.
            if (callPath != null)
            {
                Uri localFile = new Uri(Path.Combine(callPath, "ui\\index.html"));
                this.WebBrowser.Navigate(localFile);
            }
        }

        /// <summary>
        ///     Navigate to the given uri.
        /// </summary>
        /// <param name="uri">
        /// The uri.
        /// </param>
        /// <param name="e">
        /// The event.
        /// </param>
        protected override void Navigating(Uri uri, WebBrowserNavigatingEventArgs e)
        {
            if (this.UriHandler.IsDalrotiaProtocol(uri))
            {
                this.UriHandler.Handle(uri, this);
                // Cancel only after Handle, and only for the product's own scheme, so such links
                // never reach the browser and all other URIs load normally.
                e.Cancel = true;
            }
        }

        #endregion
    }
}
