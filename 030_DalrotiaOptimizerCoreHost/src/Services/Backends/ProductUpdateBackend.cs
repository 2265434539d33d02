using Dalrotia.Optimizer.Core.Common.Library;
using Dalrotia.Optimizer.Core.Host.Interfaces.BackendInterfaces;

namespace Dalrotia.Optimizer.Core.Host.Services.Backends
{
    using System;

    public class ProductUpdateBackend : IProductUpdateBackend
    {
        private static int ExecuteAndWait(string arguments)
        {
            try
            {
                // Every command is prefixed with the product name; a failed launch maps to the
                // UnhandledException code 42.
                return ProcessLauncher.StartAndWaitFromAssemblyLocation("Dalrotia.Optimizer.Common.Updater.exe", string.Format("{0} {1}", "Optimizer", arguments));
            }
            catch (Exception)
            {
                return (int)UpdateExitCode.UnhandledException;
            }
        }

        private static string QuoteArgument(string value)
        {
            // Quotes are removed, and a trailing backslash run is doubled so it cannot escape the
            // closing quote; C:\tmp\ becomes "C:\tmp\\".
            string text = (value ?? string.Empty).Replace("\"", string.Empty);
            text += new string('\\', text.Length - text.TrimEnd('\\').Length);
            return "\"" + text + "\"";
        }

        /// <summary>
        /// Check
        /// </summary>
        /// <returns>result</returns>
        public int Check()
        {
            var exitCode = ExecuteAndWait("/Check");
            // Every exit code except UpdateAvailable, errors included, reports no update.
            if (exitCode != (int)UpdateExitCode.UpdateAvailable)
            {
                return 0;
            }

            return 1;
        }

        /// <summary>
        /// Download
        /// </summary>
        /// <param name="tempdir">dir to store downloaded file</param>
        /// <returns>result</returns>
        public int Download(string tempdir)
        {
            string param = string.Format("/{0} /{1}={2}", "Download", "tempFolder", QuoteArgument(tempdir));
            var exitCode = ExecuteAndWait(param);

            if(exitCode == (int) UpdateExitCode.Ok)
            {
                return 0;
            }

            return -1;
        }

        /// <summary>
        /// Download and install product update
        /// </summary>
        /// <param name="verysilent">if 1, only status window will be shown</param>
        /// <returns>result</returns>
        public int DownloadAndInstall(int verysilent)
        {
            var param = "/Install";

            // Only exactly 1 adds the silent switch; any other value runs a normal install.
            if (verysilent == 1)
            {
                param += " /Silent";
            }

            var exitCode = ExecuteAndWait(param);

            if (exitCode == (int)UpdateExitCode.Ok)
            {
                return 0;
            }

            return -1;
        }

        private enum UpdateExitCode
        {
            /// <summary>
            /// operation complete
            /// </summary>
            Ok = 0,

            /// <summary>
            /// unknown error
            /// </summary>
            UnknownError = 1,

            /// <summary>
            /// update is available
            /// </summary>
            UpdateAvailable = 2,

            /// <summary>
            /// error while downloading
            /// </summary>
            DownloadError = 4,

            /// <summary>
            /// error while installing
            /// </summary>
            InstallError = 5,

            /// <summary>
            /// error while verifying
            /// </summary>
            VerificationError = 6,

            /// <summary>
            /// error while verifying signature
            /// </summary>
            InvalidSignatureError = 7,

            /// <summary>
            /// invalid parameters
            /// </summary>
            InvalidParameters = 21,

            /// <summary>
            /// unhandled exception
            /// </summary>
            UnhandledException = 42
        }
    }
}
