/*
 * Finds a signed installer package and hands it to a separately launched helper process. The
 * package comes from a fixed temp path if it is under 48 hours old, otherwise from a download
 * described by the update server. Any package that fails the signature check is deleted. The
 * helper executable and its NLog files are then copied into a working folder and
 * signature-checked, and the helper is started with the package path and deploy channel. All
 * download and lookup steps share the one package path built by GetUpdatePackagePath.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using Dalrotia.FirewallManager.Core.FirewallProduct;
using Dalrotia.Shared.Core.Signature;
using Dalrotia.Shared.Core.UpdateBridge;
using NLog;

namespace Dalrotia.FirewallManager.Updater
{

    public class UpdateChecker
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();
        private readonly string updateHelperName = "Dalrotia.UpdateHelper.exe";
        private readonly string nlogDependencyName = "NLog.dll";
        /// <summary>
        /// Destination name in the working folder; the source copied to it is the file named by
        /// nlogFileConfigurationName.
        /// </summary>
        private readonly string nlogConfigurationName = "NLog.config";
        private readonly string nlogFileConfigurationName = "NLogFile.config";
        private readonly string downloadPakckageName = "DalrotiaFirewallManager.msi";

        /// <summary>
        /// Returns true only when the helper process was started. A false result can mean no usable
        /// package, a failed copy, a failed helper signature or a failed launch. Exceptions from
        /// File.Delete on the package are not caught here and reach the caller.
        /// </summary>
        internal bool CheckAndStartSelfUpdate()
        {
            // check local package first
            var localInstalPackagePath = this.CheckForLocalUpdatePackage();
            // A local package with a bad signature is removed and treated as absent, so the server
            // is asked next.
            if (localInstalPackagePath != null && !this.CheckValidFileSignature(localInstalPackagePath))
            {
                File.Delete(localInstalPackagePath);
                localInstalPackagePath = null;
            }

            // if no local installation file, go check on the server
            if (localInstalPackagePath == null)
            {
                // The download lands on the same path as the local package, so a later run within
                // 48 hours reuses it instead of downloading again.
                localInstalPackagePath = this.CheckForServerUpdatePackage();
                if (localInstalPackagePath != null && !this.CheckValidFileSignature(localInstalPackagePath))
                {
                    File.Delete(localInstalPackagePath);
                    localInstalPackagePath = null;
                }
            }
            
            // if no update package is available, do nothing
            if (localInstalPackagePath == null)
            {
                Logger.Info("No server installation package found");
                Logger.Info("No server installation package found");
                return false;
            }

            // continuing with installation if there is a local installation package to work with
            // copying update helper to the working directory
            string helperExePath;
            string helperNlogDllPath;
            string helperNlogConfigPath;
            this.CopyUpdateHelper(out helperExePath, out helperNlogDllPath, out helperNlogConfigPath);
            // The three out values are set together only after every copy succeeded, so this
            // checks that CopyUpdateHelper completed.
            if (helperExePath != null && helperNlogDllPath != null && helperNlogConfigPath != null)
            {
                var deleteTempFiles = false;
                var launchResult = false;
                // Opening with FileAccess.Read uses a read-only share mode, so other writers
                // cannot change the helper exe or DLL while these streams stay open during the
                // check and the launch.
                using (var partialInstallationPackage = new FileStream(helperExePath, FileMode.OpenOrCreate, FileAccess.Read))
                using (var fullInstallationPackage = new FileStream(helperNlogDllPath, FileMode.OpenOrCreate, FileAccess.Read))
                {
                    // Both files must pass; && skips the DLL check once the exe fails.
                    var dalrotiaCorrectSignature = this.CheckValidFileSignature(helperExePath) && this.CheckValidFileSignature(helperNlogDllPath);
                    if (dalrotiaCorrectSignature)
                    {
                        launchResult = this.LaunchUpdateHelper(helperExePath, localInstalPackagePath);
                    }
                    else
                    {
                        deleteTempFiles = true;
                    }
                }

                // Temp helper files are removed only after a failed signature check; after a
                // launch attempt they are left in place.
                if (deleteTempFiles)
                {
                    try
                    {
                        File.Delete(helperExePath);
                        File.Delete(helperNlogDllPath);
                        File.Delete(helperNlogConfigPath);
                    }
                    catch (Exception ex)
                    {
                        Logger.Error(ex);
                    }
                }

                // returning true if upate is in process now
                return launchResult;
            }
            return false;
        }

        /// <summary>
        /// Wraps the Authenticode check so that every result is logged with the file path before it
        /// is returned.
        /// </summary>
        internal bool CheckValidFileSignature(string filePath)
        {
            var signatureVerifier = new AuthenticodeVerifier();
            var result = signatureVerifier.VerifyDalrotiaSignature(filePath);
            if (result)
            {
                Logger.Info("Signature check successful [" + filePath + "]");
            }
            else
            {
                Logger.Error("Signature check failed [" + filePath + "]");
            }
            return result;
        }

        internal bool LaunchUpdateHelper(string executablepath, string msipath)
        {
            // Null checks come first so that no process is created without both paths.
            if (executablepath == null || msipath == null)
            {
                Logger.Error("UpdateHelper launch error: invalid parameters");
                return false;
            }

            // Quoting keeps a path with spaces as one argument, e.g. C:\Temp Dir\a.msi becomes
            // "C:\Temp Dir\a.msi".
            msipath = $"\"{msipath}\"";

            // The helper receives two arguments: the quoted package path, then the deploy channel.
            var arguments = $"{msipath} {ProductInfo.GetDeployChannel()}";
            using (var process = new Process())
            {
                Logger.Debug("UpdateHelper launch info: {0} - {1}", executablepath, arguments);
                process.StartInfo.CreateNoWindow = true;
                process.StartInfo.ErrorDialog = false;
                process.StartInfo.RedirectStandardError = true;
                process.StartInfo.RedirectStandardInput = true;
                process.StartInfo.RedirectStandardOutput = true;
                // UseShellExecute must be false for the redirected streams and CreateNoWindow to
                // take effect.
                process.StartInfo.UseShellExecute = false;
                process.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
                process.StartInfo.FileName = executablepath;
                process.StartInfo.Arguments = arguments;
                process.StartInfo.LoadUserProfile = false;
                process.EnableRaisingEvents = true;
                try
                {
                    process.Start();
                }
                catch (Exception ex)
                {
                    Logger.Error("UpdateHelper launch error : " + ex.Message);
                    return false;
                }
                // Disposing the Process at the end of the using block only releases the handle;
                // the started helper keeps running.
                Logger.Info("UpdateHelper launched {0}", process.Id);
                return true;
            }
        }

        /// <summary>
        /// All three outputs stay null unless the folder exists or is created and both required
        /// copies succeed.
        /// </summary>
        internal void CopyUpdateHelper(out string updatehelperPath, out string nlogPath, out string nlogConfigPath)
        {
            updatehelperPath = null;
            nlogPath = null;
            nlogConfigPath = null;
            // the temp path that is used to copy the update helper files
            var tempFolder = ProductInfo.FullUpdateHelperWorkingPath;
            if (!Directory.Exists(tempFolder))
            {
                Logger.Debug("Creating directory {0}", tempFolder);
                try
                {
                    // If the folder cannot be created, the method returns early with all outputs
                    // still null.
                    Directory.CreateDirectory(tempFolder);
                }
                catch (Exception ex)
                {
                    Logger.Error("Fail to copy update helper tool to working directory: " + ex.Message);
                    return;
                }
            }
            else
            {
                Logger.Debug("Using existing directory {0}", tempFolder);
            }

            // the source files for the update helper
            var updatehelperReleasePath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, this.updateHelperName);
            var nlogDependencyReleasePath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, this.nlogDependencyName);
            var nlogConfigurationReleasePath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, this.nlogFileConfigurationName);

            // the destination paths for the update helper
            var updatehelperExePath = Path.Combine(tempFolder, this.updateHelperName);
            var nlogDllPath = Path.Combine(tempFolder, this.nlogDependencyName);
            var nlogConfigurationPath = Path.Combine(tempFolder, this.nlogConfigurationName);

            try
            {
                Logger.Debug("Copy update helper tool to working directory: {0} - {1}", updatehelperReleasePath, updatehelperExePath);
                // Copies overwrite existing files, so stale helper files from an earlier run are
                // replaced.
                File.Copy(updatehelperReleasePath, updatehelperExePath, true);
                File.Copy(nlogDependencyReleasePath, nlogDllPath, true);

                // overwriting default NLog.config only if update helper config file is present
                if (File.Exists(nlogConfigurationReleasePath))
                {
                    File.Copy(nlogConfigurationReleasePath, nlogConfigurationPath, true);
                }
                updatehelperPath = updatehelperExePath;
                nlogPath = nlogDllPath;
                nlogConfigPath = nlogConfigurationPath;
            }
            catch (Exception ex)
            {
                Logger.Error("Fail to copy update helper tool to working directory: " + ex.Message);
            }
        }

        internal string CheckForServerUpdatePackage()
        {
            var bridge = new UpdateBridge(null);

            // The license number defaults to "free" and is replaced by the beta value only for
            // beta builds.
            var cmd = new UpdateBridgeCommand { CommandParams = { LicenseNumber = "free" } };
            if (ProductInfo.IsBeta())
            {
                cmd.CommandParams.LicenseNumber = "firewallmanagerbeta";
            }

            cmd.CommandParams.ProductId = 1764;
            cmd.CommandParams.ProductLanguage = "en";
            cmd.CommandParams.ProductVersion = ProductInfo.CurrentVersion;

            var res = bridge.CheckForUpdate(cmd);

            if (res == null)
            {
                Logger.Error("Server Response empty");
                return null;
            }

            if (res.Error != null)
            {
                // Error code -32001 is logged at Info level and any other code at Error; both
                // cases return null.
                if (res.Error.Code == -32001)
                {
                    Logger.Info("Server Response: {0} [{1}]", res.Error.Message, res.Error.Code);
                }
                else
                {
                    Logger.Error("Server Response: {0} [{1}]", res.Error.Message, res.Error.Code);
                }
                return null;
            }

            // A result missing the result object, the server or the file name is rejected before
            // any URL is built.
            if (res.Result == null || res.Result.Server == null || res.Result.Filename == null)
            {
                Logger.Error("Server Response incomplete");
                return null;
            }

            // we want to install an update, so download it
            var downloadPath = res.Result.Server + res.Result.Filename;

            var targetPath = this.GetUpdatePackagePath();

            Logger.Debug("Downloading update package from: " + downloadPath);

            try
            {
                using (var wc = new WebClient())
                {
                    // Failures are logged and reported as null; the target path is returned only
                    // after DownloadFile completes.
                    wc.DownloadFile(downloadPath, targetPath);
                }
            }
            catch (Exception e)
            {
                Logger.Error(e);
                return null;
            }

            Logger.Info("Got installation package from server");
            return targetPath;
        }

        internal string CheckForLocalUpdatePackage()
        {
            var filePath = this.GetUpdatePackagePath();

            if (File.Exists(filePath))
            {
                Logger.Info("Found a local installation package");

                // at this point the file exists
                var creationTime = File.GetCreationTime(filePath);
                // Age is measured from the file's creation time: a package created 50 hours ago
                // gives 50 > 48, so it is deleted and null is returned.
                if ((DateTime.Now - creationTime).TotalHours > 48)
                {
                    Logger.Info("Local installation package too old. Deleting file " + filePath);
                    File.Delete(filePath);
                    Logger.Info("Not using local installation package.");
                    return null;
                }
                return filePath;
            }
            Logger.Info("No local installation package found");
            return null;
        }

        internal string GetUpdatePackagePath()
        {
            // The single package location shared by the local lookup and the server download.
            return Path.Combine(ProductInfo.TempFolderPath, this.downloadPakckageName);
        }
    }
}
