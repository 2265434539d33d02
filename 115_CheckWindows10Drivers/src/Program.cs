/*
 * Command-line check that takes one folder path and looks in it for five fixed driver file names.
 * It exits 0 when any of them has a SHA256 signer according to CertificateInfo, 1 otherwise, and 2
 * on a wrong argument count. On 64-bit Windows it turns off Wow64 file system redirection before
 * reading the files and restores it in a finally block, so the restore runs on every return path
 * after the argument check. Status lines go to the console with bracketed tags.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace CheckWindows10Drivers
{
    class Program
    {
        /// <summary>
        /// Checked in this order; Any stops at the first file that passes.
        /// </summary>
        private static readonly List<string> driverNames = new List<string> { "avgntflt.sys", "avipbb.sys", "avkmgr.sys", "avnetflt.sys", "avusbflt.sys" };

        private enum ExitCodes : int
        {
            Windows10DriversInstalled = 0,
            Windows10DriversNotInstalled = 1,
            InvalidCommandLine = 2
        }

        /// <summary>
        /// Reads the native architecture rather than the process's, so a 32-bit process on 64-bit
        /// Windows still gets true.
        /// </summary>
        private static bool Is64Bit()
        {
            NativeMethods.SYSTEM_INFO systemInfo = new NativeMethods.SYSTEM_INFO();
            NativeMethods.GetNativeSystemInfo(ref systemInfo);

            return ((systemInfo.processorArchitecture == NativeMethods.ProcessorArchiterctur.AMD64) ||
                     (systemInfo.processorArchitecture == NativeMethods.ProcessorArchiterctur.IA646));
        }

        static int Main(string[] args)
        {
            // Exactly one argument is accepted; zero, or two or more, return exit code 2 before
            // redirection is touched.
            if (args.Length == 0 || args.Length >= 2)
            {
                Console.WriteLine("[Warning]\tInvalid command line");
                return (int)ExitCodes.InvalidCommandLine;
            }

            string cloudDownloadCEPFolder = args[0];

            bool is64Bit = Is64Bit();
            IntPtr ptrOldValue = IntPtr.Zero;

            try
            {
                #region DisableWow64FileSystem
                if (is64Bit)
                {
                    // A failure only prints a warning, and the check goes on with redirection
                    // still active.
                    if (!NativeMethods.Wow64DisableWow64FsRedirection(ref ptrOldValue))
                    {
                        Console.WriteLine("[Warning]\tCan't disable Wow64 file system redirection");
                    }
                }
                #endregion

                bool isWindows10Drivers = false;
                try
                {
                    // A missing or unsigned file makes IsFileEVSigned throw, which ends the whole
                    // Any: if the first driver is absent, the other four are never checked and the
                    // exit code is 1.
                    var isEVSigned = driverNames.Select(driver => Path.Combine(cloudDownloadCEPFolder, driver)).Any(CertificateInfo.IsFileEVSigned);
                    if (isEVSigned)
                    {
                        isWindows10Drivers = true;
                    }
                }
                catch (Exception e)
                {
                    Console.WriteLine(e.Message);
                    isWindows10Drivers = false;
                    Console.WriteLine("[Warning]\tCan't check drivers signature");
                }

                if (isWindows10Drivers)
                {
                    // Windows 10 Drivers
                    Console.WriteLine("[Info]\tWindows 10 Drivers are installed");
                    return (int)ExitCodes.Windows10DriversInstalled;
                }
                else
                {
                    // No Windows10 Drivers
                    Console.WriteLine("[Info]\tNo Windows 10 Drivers are installed");
                    return (int)ExitCodes.Windows10DriversNotInstalled;
                }
            }
            finally
            {
                #region RevertWow64FileSystem
                // Runs after the try block has chosen its return value; the revert is attempted
                // even if disabling failed, in which case ptrOldValue is still zero.
                if (is64Bit)
                {
                    if (!NativeMethods.Wow64RevertWow64FsRedirection(ptrOldValue))
                    {
                        Console.WriteLine("[Warning]\tCan't revert Wow64 file system redirection");
                    }
                }
                #endregion
            }
        }
    }
}
