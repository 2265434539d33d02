/*
 * Runs the updater executable through ProcessLauncher, waits for it and maps its exit code to a
 * result; any exception while launching is treated as exit code 42.
 */
using System;

namespace Dalrotia.SystemSpeedup.Core.Common.Library
{
    public static class Updater
    {
        private const string UpdateExecutable = "Dalrotia.SystemSpeedup.Core.Common.Updater.exe";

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

        static private int ExecuteAndWait(string arguments)
        {
            try
            {
                return ProcessLauncher.StartAndWaitFromAssemblyLocation(UpdateExecutable, arguments);
            }
            catch (Exception)
            {
                return (int)UpdateExitCode.UnhandledException;
            }
        }

        public static int NewAvailable()
        {
            // Returns 1 only for exit code 2; no update, a failed check and a launch failure all
            // give 0.
            int result = ExecuteAndWait(@"/check");
            return (result == (int)UpdateExitCode.UpdateAvailable) ? 1 : 0;
        }

        public static bool DownloadInstall(bool verySilent)
        {
            // Passing true gives the arguments "/install /silent"; only exit code 0 counts as
            // success.
            string arguments = @"/install";

            if (verySilent)
            {
                arguments += " " + @"/silent";
            }

            int result = ExecuteAndWait(arguments);
            return (result == (int)UpdateExitCode.Ok);
        }
    }
}
