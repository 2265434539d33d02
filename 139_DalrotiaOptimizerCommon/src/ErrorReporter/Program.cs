/*
 * Command-line entry point that uploads pending crash reports once and exits. The static
 * constructor restricts the DLL search path and checks the signature of the shared tools library
 * before Main runs, exiting with -1 on failure. Main reads and checks the arguments, starts
 * logging, forces English culture and verifies the signed files. It refuses to run while the
 * setup's mutex exists or another instance holds the global mutex. Only after the DSN and reports
 * directory pass their checks is the normalized directory handed to ErrorReportsProcessor;
 * exceptions are logged, not rethrown.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Security.AccessControl;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Dalrotia.Optimizer.Common.Tools;
using Dalrotia.Optimizer.Common.Tools.FileAuthentication;

namespace Dalrotia.Optimizer.Common.ErrorReporter
{
    internal class Program
    {
        private static Mutex _mutex;
        private static string _productName = string.Empty;
        private static string _licenseType = string.Empty;
        private static string _reportsDir = string.Empty;
        private static string _setupMutex = string.Empty;
        private static string _sentryDsn = string.Empty;

        /// <summary>
        /// A static constructor runs before Main, so these checks happen before the entry point
        /// starts. SecureOrder comes first so later native DLL loads search the module directory.
        /// </summary>
        static Program()
        {
            StartupDllSearchPath.SecureOrder();
            if (!StartupAssemblyLoadVerifier.VerifyCommonTools())
                Environment.Exit(-1);
        }

        /// <summary>
        /// Keeps only ASCII letters and underscores, so My-App 2 becomes MyApp. The result is used
        /// in registry key paths and log setup.
        /// </summary>
        private static string RemoveUnsupportedCharacters(string str)
        {
            var sb = new StringBuilder();
            foreach (var c in str.Where(c => (c >= 'A' && c <= 'Z') || (c >= 'a' && c <= 'z') || c == '_'))
            {
                sb.Append(c);
            }
            return sb.ToString();
        }

        /// <summary>
        /// Prefixes match case-insensitively while each value keeps its case, and a repeated switch
        /// overwrites the earlier one. Each Substring offset equals its prefix length. Name,
        /// reports directory and DSN are required; license and setup mutex may be absent. A name
        /// made only of removed characters ends up empty and fails the check.
        /// </summary>
        private static bool GetCmdLineParameters(IEnumerable<string> args)
        {
            foreach (var arg in args)
            {
                if (arg.ToLower().StartsWith("/name:"))
                    _productName = RemoveUnsupportedCharacters(arg.Substring(6));

                if (arg.ToLower().StartsWith("/license:"))
                    _licenseType = arg.Substring(9);

                if (arg.ToLower().StartsWith("/reports:"))
                    _reportsDir = arg.Substring(9);

                if (arg.ToLower().StartsWith("/setupmutex:"))
                    _setupMutex = arg.Substring(12);

                if (arg.ToLower().StartsWith("/sentrydsn:"))
                    _sentryDsn = arg.Substring(11);
            }
            return !string.IsNullOrWhiteSpace(_productName) &&
                   !string.IsNullOrWhiteSpace(_reportsDir) &&
                   !string.IsNullOrWhiteSpace(_sentryDsn);
        }

        /// <summary>
        /// The mutex name comes from the assembly's Guid attribute in the Global namespace, so it
        /// applies across all sessions. WaitOne(0) does not block, and the static field keeps the
        /// mutex referenced until the process exits. If the wait throws, the handler releases the
        /// mutex and tries the zero-timeout wait once more.
        /// </summary>
        private static bool IsSingleInstance()
        {
            var guidAttribute =
                (GuidAttribute)
                    Assembly.GetExecutingAssembly().GetCustomAttributes(typeof(GuidAttribute), false).GetValue(0);
            var mutexName = $@"Global\{{{guidAttribute.Value}}}";
            _mutex = new Mutex(false, mutexName);
            GC.KeepAlive(_mutex);

            try
            {
                return _mutex.WaitOne(0, false);
            }
            catch (Exception)
            {
                _mutex.ReleaseMutex();
                return _mutex.WaitOne(0, false);
            }
        }

        /// <summary>
        /// An empty name, or any failure to open the mutex, including its absence, counts as no
        /// setup running.
        /// </summary>
        private static bool SetupMutexExists()
        {
            try
            {
                if (string.IsNullOrWhiteSpace(_setupMutex))
                    return false;

                Mutex.OpenExisting(_setupMutex, MutexRights.Synchronize).Dispose();
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// One product name gets a separate first log argument, matching the same rename that the
        /// observer applies to its registry key.
        /// </summary>
        private static void InitLog(string productName)
        {
            if (productName.Equals("SystemSpeedup", StringComparison.InvariantCultureIgnoreCase))
            {
                Log.Init("Speedup", productName);
            }
            else
            {
                Log.Init(productName);
            }
        }

        private static void Main(string[] args)
        {
            try
            {
                if (!GetCmdLineParameters(args))
                {
                    // Logging falls back to a fixed name when no usable product name was given.
                    InitLog(string.IsNullOrWhiteSpace(_productName) ? "OptimizerHost" : _productName);
                    Log.Error(LogModule.Settings, "Invalid command line parameters for error reporter");
                    return;
                }

                InitLog(_productName);

                // enforce english culture since we need to reliably parse the error report
                CommonFunctions.SetEnglishCulture();

                VerifyAssemblies();

                // The setup check comes before the instance mutex is taken, so an instance that
                // quits because setup is running never holds that mutex.
                if (SetupMutexExists())
                {
                    Log.Error(LogModule.Settings, "Cannot start error reporter because setup is currently running");
                    return;
                }

                if (!IsSingleInstance())
                {
                    Log.Warning(LogModule.Settings,
                        $"There is already an instance of {Assembly.GetExecutingAssembly().GetName().Name} running");
                    return;
                }

                if (!CheckSentryDsn())
                {
                    Log.Error(LogModule.Test, "Sentry dsn is not plausible");
                    return;
                }

                if (!CheckReportsDir())
                {
                    Log.Error(LogModule.Test, "Reports dir is not plausible: " + _reportsDir);
                    return;
                }

                Log.Info(LogModule.Test, "Scanning for all existing reports:");

                var processor = new ErrorReportsProcessor(_productName, _licenseType, _sentryDsn);
                processor.ProcessDirectory(_reportsDir);
            }
            catch (Exception e)
            {
                Log.Error(LogModule.Test, "Unhandled exception while processing error reports: " + e.Message);
            }
        }

        /// <summary>
        /// Both URI parse checks must pass before the host is read; any exception is logged and
        /// counts as failure.
        /// </summary>
        private static bool CheckSentryDsn()
        {
            try
            {
                // The DSN must be an absolute URI whose host part ends in the expected domain.
                Uri dsnUri;
                return (Uri.IsWellFormedUriString(_sentryDsn, UriKind.Absolute) &&
                        Uri.TryCreate(_sentryDsn, UriKind.Absolute, out dsnUri) &&
                        dsnUri.Host.EndsWith("sentry.dalrotia.net", StringComparison.OrdinalIgnoreCase));
            }
            catch (Exception e)
            {
                Log.Error(LogModule.Test, e.Message);
                return false;
            }
        }

        /// <summary>
        /// GetFullPath resolves relative parts and .. segments before the prefix test. For example,
        /// root\App\..\App\Errors becomes root\App\Errors and passes. The normalized value replaces
        /// the field, so the processor scans the path that was checked. Because rootPath ends with
        /// a separator, a sibling folder whose name only starts the same way fails the test.
        /// </summary>
        private static bool CheckReportsDir()
        {
            var rootPath = System.IO.Path.GetFullPath(System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), @"Dalrotia\"));
            _reportsDir = System.IO.Path.GetFullPath(_reportsDir);
            // The reports directory must be under CommonApplicationData\Dalrotia\ and contain
            // "Errors" somewhere after the start.
            return _reportsDir.StartsWith(rootPath, StringComparison.InvariantCultureIgnoreCase) && _reportsDir.IndexOf("Errors", StringComparison.InvariantCultureIgnoreCase ) > 0;
        }

        /// <summary>
        /// Checks the executable and the tools library in the base directory against two accepted
        /// publisher names. The process exits with -1 when LockAndVerifyAssemblies returns false.
        /// </summary>
        private static void VerifyAssemblies()
        {
            var assemblyFileNames = new ReadOnlyCollection<string>(new List<string>
            {
                System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Dalrotia.Optimizer.Common.ErrorReporter.exe"),
                System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Dalrotia.Optimizer.Common.Tools.dll")
            });
            var processName = Process.GetCurrentProcess().ProcessName;
            using (var verifier = new AssemblyLoadVerifier(AppDomain.CurrentDomain, processName, new[] {"Dalrotia Operations GmbH & Co. KG", "Dalrotia Operations GmbH"}))
            {
               if (!verifier.LockAndVerifyAssemblies(assemblyFileNames))
               {
                   Log.Error(LogModule.CommonTools, "File signature verification failed");
                   Environment.Exit(-1);
                   }
            }
        }
    }
}
