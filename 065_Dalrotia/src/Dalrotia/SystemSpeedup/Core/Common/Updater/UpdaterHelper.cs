/*
 * Wraps a ProductUpdater object in the two steps the updater program uses: checking whether a
 * newer version exists, and downloading, verifying and installing it. Each method creates its own
 * ProductUpdater and calls Check first, mapping its integer SwmRetVals codes to a bool or to an
 * UpdateHelperInstallResult. Downloads go to a fixed folder under the shared application data
 * folder. The downloaded file is locked with read access while its signature is verified and while
 * Install runs. Exceptions are caught and logged inside each method, so callers only see the
 * return value.
 */
using System;
using System.IO;
using Dalrotia.SystemSpeedup.Core.Common.Library;
using Dalrotia.SystemSpeedup.Core.Common.Library.FileAuthentication;
using SpeedupInterface;

namespace Dalrotia.SystemSpeedup.Core.Common.Updater
{
    /// <summary>
    /// Outcome of DownloadAndInstall; Program gives its own exit code only to Success, VerifyError,
    /// DownloadError and InstallError.
    /// </summary>
    public enum UpdateHelperInstallResult
    {
        Success,
        NoDownloadUrl,
        DownloadError,
        NoDownloadFile,
        VerifyError,
        InstallError,
        UnknownError
    }

    public static class UpdaterHelper
    {
        /// <summary>
        /// Ends with a backslash under the shared application data folder, e.g.
        /// C:\ProgramData\Dalrotia\SystemSpeedup\Update\.
        /// </summary>
        private static string GetTempFolder()
        {
            string tempFolder = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + "\\Dalrotia\\SystemSpeedup\\Update\\";
            return tempFolder;
        }

        /// <summary>
        /// Returns true only when Check returns 1. error is set only when Check returns -1, and
        /// keeps its incoming value for 0, for any other value and on an exception.
        /// </summary>
        public static bool IsAvailable(ref string error)
        {
            try
            {
                Log.Info(LogModule.UniversalCommon, "Checking for available updates");
                var updater = new ProductUpdater();
                switch (updater.Check())
                {
                    // The cases are cast to int because Check returns int; NO_UPDATE_AVAILABLE is
                    // 0, the same value as OK.
                    case (int) SwmRetVals.NO_UPDATE_AVAILABLE:
                        Log.Info(LogModule.UniversalCommon, "No new updates available");
                        return false;
                    case (int) SwmRetVals.UPDATE_AVAILABLE:
                        Log.Info(LogModule.UniversalCommon, "New updates available");
                        return true;
                    case (int) SwmRetVals.ERROR:
                        Log.Info(LogModule.UniversalCommon, "Update request failed");
                        error = updater.LastError();
                        return false;

                    default:
                        Log.Error(LogModule.UniversalCommon, "Unknown error while checking for updates");
                        break;
                }

                return false;
            }
            catch (Exception e)
            {
                Log.Error(LogModule.UniversalCommon, "Unable to check for available updates: " + e.Message);
                return false;
            }
        }

        public static UpdateHelperInstallResult DownloadAndInstall(bool verySilent)
        {
            try
            {
                Log.Info(LogModule.UniversalCommon, "Downloading and installing updates");
                var updater = new ProductUpdater();

                Log.Info(LogModule.UniversalCommon, "Getting download url");
                // Check is repeated here rather than taken from IsAvailable; any result other than
                // 1, including 0 or -1, ends in NoDownloadUrl below.
                if (updater.Check() == (int) SwmRetVals.UPDATE_AVAILABLE)
                {
                    string tempFolder = GetTempFolder();

                    Log.Info(LogModule.UniversalCommon, "Downloading update to: " + tempFolder);
                    // Any value other than 0 counts as a failed download, and that number is
                    // logged.
                    int downloadResult = updater.Download(tempFolder);
                    if (downloadResult != (int) SwmRetVals.OK)
                    {
                        Log.Error(LogModule.UniversalCommon, "Unable to download update. Error: " + downloadResult);
                        return UpdateHelperInstallResult.DownloadError;
                    }

                    // UpdateFile is read only after Download succeeds and is joined to tempFolder;
                    // if it is an absolute path, Path.Combine returns it unchanged.
                    string updateFile = Path.Combine(tempFolder, updater.UpdateFile);
                    if (File.Exists(updateFile))
                    {
                        Log.Info(LogModule.UniversalCommon, "Locking downloaded update");
                        // Taken before verification and released only in the finally below, so the
                        // file stays locked with read access through both the signature check and
                        // Install. If locking throws, the outer catch returns UnknownError.
                        FileLockHandle lockHandle = FileLockHandle.CreateWithReadAccess(updateFile);
                        try
                        {
                            Log.Info(LogModule.UniversalCommon, "Verifying downloaded update");
                            // verify file
                            var verifier = new AssemblyLoadVerifier(AppDomain.CurrentDomain);
                            // A failed signature check returns before Install is ever called.
                            if (!verifier.VerifyAssembly(updateFile, false))
                            {
                                Log.Error(LogModule.UniversalCommon, "Update verification failed: " + updateFile);
                                return UpdateHelperInstallResult.VerifyError;
                            }

                            Log.Info(LogModule.UniversalCommon, "Installing update (Verysilent: " + verySilent + ")");
                            // The bool is passed to the COM method as 1 or 0.
                            int installResult = updater.Install(verySilent ? 1 : 0);
                            if (installResult != (int) SwmRetVals.OK)
                            {
                                Log.Error(LogModule.UniversalCommon, "Unable to install update");
                                return UpdateHelperInstallResult.InstallError;
                            }

                            return UpdateHelperInstallResult.Success;
                        }
                        finally
                        {
                            // Runs on every return inside the try, including the VerifyError and
                            // InstallError returns.
                            Log.Info(LogModule.UniversalCommon, "Unlocking downloaded update");
                            lockHandle.Release();
                        }
                    }
                    else
                    {
                        Log.Info(LogModule.UniversalCommon, "Cannot find downloaded update");
                        return UpdateHelperInstallResult.NoDownloadFile;
                    }

                }

                Log.Error(LogModule.UniversalCommon, "Unable to get download url");
                return UpdateHelperInstallResult.NoDownloadUrl;
            }
            catch (Exception e)
            {
                // An exception from creating the updater, Check, Download, locking, verification
                // or Install ends up here as UnknownError.
                Log.Error(LogModule.UniversalCommon, "Unable to check for available updates: " + e.Message);
                return UpdateHelperInstallResult.UnknownError;
            }
        }
    }
}
