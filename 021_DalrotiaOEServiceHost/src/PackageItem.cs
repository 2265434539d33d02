namespace Dalrotia.OE.ServiceHost
{
    using System;
    using System.Collections.Generic;
    using Dalrotia.OE.WinCore;
    using Dalrotia.OE.WinCore.Interface;

    /// <summary>
    /// Data holder for one install request; the license handler fills only some fields and leaves
    /// the rest at their defaults.
    /// </summary>
    public class PackageItem : IPackageItem
    {
        /// <summary>
        /// Gets or sets the download Uri.
        /// </summary>
        /// <value>
        /// The download Uri.
        /// </value>
        public Uri DownloadUri
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the license key.
        /// </summary>
        /// <value>
        /// The license key.
        /// </value>
        public string LicenseKey
        {
            get;
            set;
        }

        /// <summary>Gets or sets the email.</summary>
        /// <value>The email.</value>
        public string Email
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the name of the file after installing
        /// </summary>
        /// <value>
        /// The name of the file after installing.
        /// </value>
        public string InstallFileName
        {
            // The license handler sets this to an empty string when the executable cannot be
            // resolved inside the install location.
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the command line parameters.
        /// </summary>
        /// <value>
        /// The command line parameters.
        /// </value>
        public string CommandLineParameters
        {
            // For license updates this begins with the license key file path.
            get;
            set;
        }

        /// <summary>Gets or sets the service id.</summary>
        /// <value>The service id.</value>
        public string ServiceId
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the expected file name extension.
        /// </summary>
        /// <value>
        /// The expected file name extension.
        /// </value>
        public Extension ExpectedFileNameExtension
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the process start behavior.
        /// </summary>
        /// <value>
        /// The process start behavior.
        /// </value>
        public ProcessStartBehavior ProcessStartBehavior
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the public keys.
        /// </summary>
        /// <value>
        /// The public keys.
        /// </value>
        public List<string> PublicKeys
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the custom installer.
        /// </summary>
        /// <value>
        /// The custom installer.
        /// </value>
        public ICustomInstaller CustomInstaller
        {
            get;
            set;
        }

        /// <summary>Gets or sets the return code actions.</summary>
        /// <value>The return code actions.</value>
        public List<ReturnCodeAction> ReturnCodeActions
        {
            // Taken directly from the backend message, so it may be null.
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the service installer monitor.
        /// </summary>
        /// <value>The service installer monitor.</value>
        public IServiceInstallerMonitor ServiceInstallerMonitor
        {
            get;
            set;
        }
    }
}
