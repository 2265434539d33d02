/*
 * Entry point of the error reporter process, which uploads pending crash reports once and exits.
 * The static constructor checks the signer of CommonUtils before Main runs. Main then starts
 * logging, switches to English culture and verifies the signatures of the executable and
 * CommonUtils. It refuses to run while setup's named mutex exists or another instance holds this
 * program's mutex, and then hands the reports directory to ErrorReportsProcessor. Any exception
 * escaping this sequence is logged, and the process ends normally.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Security.AccessControl;
using System.Threading;

using Dalrotia.GameBooster.Core.CommonUtils;
using Dalrotia.GameBooster.Core.CommonUtils.FileAuthentication;

namespace Dalrotia.GameBooster.Core.ErrorReporter
{
    class Program
    {
        /// <summary>
        /// Runs before Main, so a failed check exits with -1 before any other startup step.
        /// </summary>
        static Program()
        {
            if (!StartupAssemblyLoadVerifier.VerifyAssembly("Dalrotia.GameBooster.Core.CommonUtils.dll"))
                Environment.Exit(-1);
        }

        /// <summary>
        /// The mutex name is "Global\{" plus the assembly's Guid attribute plus "}", so it is
        /// shared across sessions. WaitOne(0) tries to take it without waiting, and the static
        /// field keeps the mutex referenced for the rest of the process.
        /// </summary>
        private static bool IsSingleInstance()
        {
            var identifier = string.Format(@"Global\{{{0}}}",
                ((GuidAttribute)Assembly.GetExecutingAssembly().GetCustomAttributes(typeof(GuidAttribute), false).GetValue(0)).Value);

            _mutex = new Mutex(false, identifier);
            GC.KeepAlive(_mutex);

            try {
                return _mutex.WaitOne(0, false);
            }
            catch (Exception) {
                _mutex.ReleaseMutex();
                return _mutex.WaitOne(0, false);
            }
        }

        /// <summary>
        /// Returns true only when the setup mutex already exists and can be opened; any failure to
        /// open it, including denied access, counts as absent. The opened handle is closed at once.
        /// </summary>
        private static bool SetupMutexExists()
        {
            try {
                Mutex.OpenExisting("GAMEBOOSTER-39FBE3AF-0F09-4D8A-A450-F6ABE0577BB4", MutexRights.Synchronize).Dispose();
                return true;
            } catch (Exception) {
                return false;
            }
        }

        private static Mutex _mutex;

        private static void Main(string[] args)
        {
            try
            {
				Log.Init();
				Log.Info(LogModule.CORE_SERVICE, "Starting " + Assembly.GetExecutingAssembly().GetName().Name);

				GlobalFunctions.SetEnglishCulture();

                VerifyAssemblies();
                if (SetupMutexExists()) {
                    Log.Error(LogModule.CORE_SERVICE, "Cannot start error reporter because setup is currently running");
                    return;
                }

                if (!IsSingleInstance()) {
                    Log.Warning(LogModule.CORE_SERVICE, string.Format("There is already an instance of {0} running", Assembly.GetExecutingAssembly().GetName().Name));
                    return;
                }

                Log.Info(LogModule.CORE_ERRORREPORTER_MAIN, "Scanning for all existing reports:");
                var processor = new ErrorReportsProcessor();
                processor.ProcessDirectory(GlobalDefinitions.ErrorReportsDir);
            } catch (Exception e) {
                Log.Error(LogModule.CORE_ERRORREPORTER_MAIN, "Unhandled exception while processing error reports: " + e.Message);
            }
        }

        private static void VerifyAssemblies()
        {
            var assembliesToLock = new ReadOnlyCollection<string>(new List<string>
            {
                // Current executable
                Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Dalrotia.GameBooster.Core.ErrorReporter.exe"),
                // Common tools assemblies
                Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Dalrotia.GameBooster.Core.CommonUtils.dll"),
            });

            // Both publisher names are passed on. A failed check logs the error and exits with -1
            // instead of continuing.
            var strPubsFilter = new[] { "Dalrotia Operations GmbH & Co. KG", "Dalrotia Operations GmbH" };
            using (var runOnceVerifier = new AssemblyLoadVerifier(AppDomain.CurrentDomain, Process.GetCurrentProcess().ProcessName, strPubsFilter)) {
                if (!runOnceVerifier.LockAndVerifyAssemblies(assembliesToLock)) {
                    Log.Error(LogModule.CORE_ASSEMBLY_VERIFIER, "File signature verification failed");
                    Environment.Exit(-1);
                }
            }
        }
    }
}
