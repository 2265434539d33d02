/*
 * Runs an updater executable from the assembly's folder with "SystemSpeedup" and a command switch,
 * waits for it to exit, and maps its exit code to the interface results. Check reports 1 only for
 * exit code 2, UpdateAvailable. Download and DownloadAndInstall return 0 on exit code 0 and -1 on
 * any other code.
 */
using System;
using Dalrotia.SystemSpeedup.Core.Common.Library;
using Dalrotia.SystemSpeedup.Core.Host.Interfaces.BackendInterfaces;

namespace Dalrotia.SystemSpeedup.Core.Host.Services.Backends
{
    public class ProductUpdateBackend : IProductUpdateBackend
    {
        private enum UpdateExitCode
        {
            Ok = 0,
            UnknownError = 1,
            UpdateAvailable = 2,
            DownloadError = 4,
            InstallError = 5,
            VerificationError = 6,
            InvalidSignatureError = 7,
            InvalidParameters = 21,
            UnhandledException = 42
        }

        /// <summary>
        /// If the launch throws, 42 is returned. That is nonzero, so Download and Install yield -1
        /// and Check yields 0.
        /// </summary>
        private static int ExecuteAndWait(string arguments)
        {
            try
            {
                return ProcessLauncher.StartAndWaitFromAssemblyLocation("Dalrotia.Optimizer.Common.Updater.exe", string.Format("{0} {1}", "SystemSpeedup", arguments));
            }
            catch (Exception)
            {
                return (int) UpdateExitCode.UnhandledException;
            }    
        }

        /// <summary>
        /// Removes embedded double quotes (null becomes empty) and doubles trailing backslashes, so
        /// the closing quote is not read as escaped. Example: C:\tmp\ has one trailing backslash,
        /// becomes C:\tmp\\ and is returned as "C:\tmp\\".
        /// </summary>
        private static string QuoteArgument(string value)
        {
            var escaped = (value ?? "").Replace("\"", "");
            escaped += new string('\\', escaped.Length - escaped.TrimEnd('\\').Length);
            return "\"" + escaped + "\"";
        }

        public int Check()
        {
            return ExecuteAndWait("/Check") == 2 ? 1 : 0;
        }

        public int Download(string tempdir)
        {
            const string arguments = "/Download";
            return ExecuteAndWait(arguments + " /tempFolder=" + QuoteArgument(tempdir)) == 0 ? 0 : -1;
        }

        public int DownloadAndInstall(int verysilent)
        {
            string arguments = "/Install";

            // Only the value 1 adds the silent switch; any other value runs the install without
            // it.
            if (verysilent == 1)
                arguments += " /Silent";
            return ExecuteAndWait(arguments) == 0 ? 0 : -1;
        }
    }
}
