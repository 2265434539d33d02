/*
 * Runs a command-line updater that first checks the signatures of its own assemblies, then starts
 * logging and sets English culture, then takes a single-instance guard keyed by a fixed name. A
 * first instance handles /check through UpdaterHelper.IsAvailable and /install through
 * UpdaterHelper.DownloadAndInstall, and turns each outcome into an ExitCode passed to
 * Environment.Exit. Any exception is logged, reported and turned into UnhandledException. An
 * instance started while another is running does nothing and returns from Main.
 */
using System;
using System.Globalization;
using System.IO;
using Dalrotia.SystemSpeedup.Core.Common.Library;
using Dalrotia.SystemSpeedup.Core.Common.Library.FileAuthentication;
using SpeedupInterface;

namespace Dalrotia.SystemSpeedup.Core.Common.Updater
{
    internal class Program
    {
        /// <summary>
        /// Ends the process at once with the enum's numeric value, so code after a call, such as
        /// the break statements in Main's switch, is never reached.
        /// </summary>
        private static void ExitApplication(ExitCode exitCode)
        {
            Environment.Exit((int) exitCode);
        }

        /// <summary>
        /// Only the argument side is normalized: each argument is lowercased with the invariant
        /// culture and compared ordinally to arg, so arg must already be lowercase; e.g. "/Install"
        /// on the command line matches "/install". An empty args array returns false.
        /// </summary>
        private static bool IsCommandLineArg(string[] args, string arg)
        {
            if (args.Length > 0)
            {
                foreach (string argument in args)
                {
                    if (argument.ToLower(CultureInfo.InvariantCulture).Equals(arg))
                    {
                        Log.Spam(LogModule.UniversalCommon, "Found \"" + arg + "\" command line parameter");
                        return true;
                    }
                }
            }

            Log.Spam(LogModule.UniversalCommon, "No and/or unknown command line parameters");
            return false;
        }

        /// <summary>
        /// Checks the updater and each DLL it depends on, and &amp;&amp; stops at the first
        /// failure; any failure exits with InvalidSignatureError (7).
        /// </summary>
        private static void VerifyAssemblies()
        {
            using (var verifier = new AssemblyLoadVerifier(AppDomain.CurrentDomain))
            {
                bool ok = verifier.VerifyAssembly("Dalrotia.SystemSpeedup.Core.Common.Updater.exe", true)
                          && verifier.VerifyAssembly("Dalrotia.SystemSpeedup.Core.Common.Library.dll", true)
                          && verifier.VerifyAssembly("Dalrotia.SystemSpeedup.UI.Resources.dll", true)
                          && verifier.VerifyAssembly("Dalrotia.SystemSpeedup.UI.Common.dll", true)
                          && verifier.VerifyAssembly("Speedup.dll", true);
                if (!ok)
                {
                    Log.Error(LogModule.UniversalCommon, "File signature verification failed");
                    ExitApplication(ExitCode.InvalidSignatureError);
                }
            }
        }

        private static void Main(string[] args)
        {
            try
            {
                // Runs before Log.Init and the culture change, so the signature checks come before
                // any other setup.
                VerifyAssemblies();

                Log.Init("");
                GlobalFunctions.SetEnglishCulture();

                string singleMutexName = "Dalrotia.SystemSpeedup.Core.Common.Updater";

                using (var inst = new SingleInstance(singleMutexName, true))
                {
                    // A second instance skips this block and Main returns normally, which gives
                    // exit code 0.
                    if (inst.IsFirst)
                    {
                        // /check is tested first and exits on both branches, so when both /check
                        // and /install are given, only the check runs.
                        if (IsCommandLineArg(args, "/check"))
                        {
                            // Starts empty because IsAvailable writes error only when the updater
                            // reports ERROR, so the whitespace test below logs only real messages.
                            string error = "";
                            if (UpdaterHelper.IsAvailable(ref error))
                            {
                                ExitApplication(ExitCode.UpdateAvailable);
                            }
                            else
                            {
                                if (!string.IsNullOrWhiteSpace(error))
                                {
                                    Log.Error(LogModule.UniversalCommon, "Unable to check for updates: " + error);
                                }

                                // Any result other than "available", including a failed check,
                                // exits with Ok (0).
                                ExitApplication(ExitCode.Ok);
                            }
                        }

                        if (IsCommandLineArg(args, "/install"))
                        {
                            // /silent is an independent flag whose presence is passed on as
                            // verySilent.
                            var installResult = UpdaterHelper.DownloadAndInstall(IsCommandLineArg(args, "/silent"));
                            switch (installResult)
                            {
                                case UpdateHelperInstallResult.Success:
                                    ExitApplication(ExitCode.Ok);
                                    break;

                                case UpdateHelperInstallResult.VerifyError:
                                    Log.Error(LogModule.UniversalCommon, "New version signature verification failed");
                                    ExitApplication(ExitCode.VerificationError);
                                    break;

                                case UpdateHelperInstallResult.DownloadError:
                                    Log.Error(LogModule.UniversalCommon, "New version downloading failed");
                                    ExitApplication(ExitCode.DownloadError);
                                    break;

                                case UpdateHelperInstallResult.InstallError:
                                    Log.Error(LogModule.UniversalCommon, "New version installation failed");
                                    ExitApplication(ExitCode.InstallError);
                                    break;

                                // NoDownloadUrl, NoDownloadFile and UnknownError all land here and
                                // exit with UnknownError (1).
                                default:
                                    Log.Error(LogModule.UniversalCommon, "Unknown download/install error");
                                    ExitApplication(ExitCode.UnknownError);
                                    break;
                            }
                        }

                        // Reached only when neither /check nor /install is given, because both
                        // branches above always exit.
                        ExitApplication(ExitCode.InvalidParameters);
                    }
                }
            }
            catch (Exception e)
            {
                // Besides being logged, the exception is passed to CreateErrorReport before the
                // process exits with 42.
                Log.Error(LogModule.UniversalCommon, "Unhandled exception: " + e.Message);
                GlobalFunctions.CreateErrorReport(e);
                ExitApplication(ExitCode.UnhandledException);
            }
        }
    }
}
