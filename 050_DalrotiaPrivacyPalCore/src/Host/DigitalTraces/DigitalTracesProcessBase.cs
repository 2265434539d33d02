/*
 * Runs a helper executable from the module directory as a child process and turns its standard
 * output into progress reports. StartProcessAndWait first requires the file to exist and to pass a
 * signature check by AssemblyLoadVerifier, then starts it without a window using slash-prefixed
 * arguments and blocks until it exits. Each output line that parses as an integer is clamped to
 * 0–100 and passed to the virtual OnProgress, and the Exited event reports 100. Subclasses
 * override OnProgress to receive these reports, which arrive on process event threads rather than
 * on the caller's thread.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using Dalrotia.Optimizer.Common.Tools;
using Dalrotia.Optimizer.Common.Tools; // AssemblyLoadVerifier: the one of 043
using Dalrotia.PrivacyPal.Core.CommonUtils;

namespace Dalrotia.PrivacyPal.Core.Host.DigitalTraces
{
    public class DigitalTracesProcessBase
    {
        private string BasePath()
        {
            return GlobalFunctions.GetModuleDir();
        }

        /// <summary>
        /// Returns false for a blank or missing path. Otherwise it returns the verifier's answer
        /// for that single file, checked against one expected signer name under the current process
        /// name.
        /// </summary>
        public bool IsDalrotiaSignedClient(string fileName)
        {
            if (string.IsNullOrWhiteSpace(fileName) || !File.Exists(fileName))
            {
                return false;
            }

            // Prepare param for signature method
            var fileNames = new List<string>() { fileName };

            // Form the trusted ones
            var verifier = new AssemblyLoadVerifier(AppDomain.CurrentDomain, Process.GetCurrentProcess().ProcessName,
                new string[] { "Dalrotia Operations GmbH & Co. KG" });

            return verifier.LockAndVerifyAssemblies(fileNames.AsReadOnly());
        }

        protected bool StartProcessAndWait(string processName, string name, int sessionId = -1)
        {
            var exe = Path.Combine(BasePath(), processName);
            if (!File.Exists(exe) || !IsDalrotiaSignedClient(exe))
            {
                Log.Error(LogModule.DigitalTracesScan, string.Format("Digital traces process {0} does not exist or is invalid", exe));
                return false;
            }

            if (string.IsNullOrWhiteSpace(name))
            {
                Log.Error(LogModule.DigitalTracesScan, "Invalid parameters for digital traces process");
                return false;
            }

            // With name "scan" and sessionId 2 the arguments are "/scan /2". The default sessionId
            // of -1 gives just "/scan".
            var args = sessionId >= 0 ? "/" + name + " /" + sessionId : "/" + name;
            Log.Verbose(LogModule.DigitalTracesScan, string.Format("Starting digital traces process {0} with args {1}", exe, args));

            var process = new Process();
            
            // EnableRaisingEvents is needed for Exited to fire, and redirecting output requires
            // UseShellExecute to be false.
            process.EnableRaisingEvents = true;
            process.OutputDataReceived += ProcessOnOutputDataReceived;
            process.Exited += ProcessOnExited;
            process.StartInfo.RedirectStandardOutput = true;
            process.StartInfo.WorkingDirectory = BasePath();
            process.StartInfo.FileName = exe;
            process.StartInfo.Arguments = args.Trim();
            process.StartInfo.UseShellExecute = false;
            process.StartInfo.CreateNoWindow = true;
            
            try
            {
                process.Start();
                // Asynchronous reading can only begin after Start. The parameterless WaitForExit
                // also waits until the redirected output is drained, and true is returned whatever
                // the exit code.
                process.BeginOutputReadLine();
                process.WaitForExit();

                Log.Verbose(LogModule.DigitalTracesScan, string.Format("Digital traces process {0} finished", exe));
                return true;
            }
            catch (Exception e)
            {
                Log.Error(LogModule.DigitalTracesScan, string.Format("Digital traces process {0} failed: {1}", exe, e.Message));
                return false;
            }
        }

        private void ProcessOnExited(object sender, System.EventArgs eventArgs)
        {
            Log.Verbose(LogModule.DigitalTracesScan, "Digital traces process is exiting");
            OnProgress(100);
        }

        private void ProcessOnOutputDataReceived(object sender, DataReceivedEventArgs dataReceivedEventArgs)
        {
            if (string.IsNullOrWhiteSpace(dataReceivedEventArgs.Data))
            {
                return;
            }

            // For example, " 150 " becomes 100, "-5" becomes 0, and text such as "done" is ignored
            // without a report.
            var progress = 0;
            if (int.TryParse(dataReceivedEventArgs.Data.Trim(), out progress))
            {
                Log.Verbose(LogModule.DigitalTracesScan, string.Format("Digital traces process progress: {0}", progress));
                if (progress < 0)
                {
                    progress = 0;
                }
                else if (progress > 100)
                {
                    progress = 100;
                }

                OnProgress(progress);
            }
        }

        protected virtual void OnProgress(int progress)
        {
        }
    }
}
