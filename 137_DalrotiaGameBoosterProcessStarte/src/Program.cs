/*
 * Starts the program named by the first command-line argument and exits with the new process's id
 * as the exit code. If starting fails, it appends a timestamped line to an error log under the
 * common application data folder and exits with -1.
 */
using System;
using System.Diagnostics;
using System.IO;

namespace Dalrotia.GameBooster.ProcessStarter
{
    class Program
    {
        static int Main(string[] args)
        {
            // This needs at least one argument, and this read sits outside the try, so a missing
            // argument throws without writing a log entry.
            ProcessStartInfo processStartInfo = new ProcessStartInfo(args[0]);
            try
            {
                Process p = Process.Start(processStartInfo);

                // The exit code carries the started process's id rather than a success status.
                Environment.Exit(p.Id);
            }
            catch (Exception ex)
            {
                // Write error log of failed starting.
                string logDir = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + @"\Dalrotia\GameBooster\Errors\";
                Directory.CreateDirectory(logDir);
                string logFile = logDir + "ProcessStarterErrorLog.log";
                if (!File.Exists(logFile))
                {
                    using (File.CreateText(logFile)) { }
                }

                // Open the file to append new lines
                using (StreamWriter sw = File.AppendText(logFile))
                {
                    sw.WriteLine(string.Format("{0}\t[ProcessStarter.exe] Error starting process {1}, Exception: {2}", DateTime.Now.ToString("yyyyMMdd/HH:mm:ss.fff"), processStartInfo, ex.Message));
                }

                Environment.Exit(-1);
            }

            return -1;
        }
    }
}
