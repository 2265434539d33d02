/*
 * Starts external programs in several ways: hidden without the shell, elevated through the shell's
 * "runas" verb, blocking until exit, from the running assembly's folder, in the detected user
 * session, or as a URL or command through shell execution. Each entry point catches its own
 * exceptions, logs them through the private Log_ helpers, and returns null or -1 instead of
 * throwing. Error 1223, a cancelled operation such as a declined elevation prompt, is logged as a
 * warning rather than an error. The FromAssemblyLocation variants first resolve a bare file name
 * against the assembly folder and then call the matching base method.
 */
using System;using System.Diagnostics;using System.IO;using System.Reflection;

namespace Dalrotia.SystemSpeedup.Core.Common.Library {
    public class ProcessLauncher
    {
        /// <summary>
        /// Leaves a path that has any directory part unchanged. A bare name like "tool.exe" gets an
        /// empty directory and is joined to the executing assembly's folder. If the path check
        /// throws, the name is joined as well and left for the start to fail.
        /// </summary>
        private static string AdjustExecutablePath(string executable)
        {
            try 
            {  
                if(Path.GetDirectoryName(executable) != "") // seems the path is already set, so return it asis 
                    return executable; 
            }catch(Exception){ /* maybe something wrong with path, let the process starting to fail*/}
            return Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), executable);
        }

        public static Process Start(string fileName, string arguments)
        {
            try
            {
                // File.Exists requires a full path or one relative to the current directory. There
                // is no PATH search, and a missing file is logged and gives null.
                if (File.Exists(fileName))
                {
                    // Starts hidden, with no shell execution, so the file must be an executable
                    // rather than a document.
                    var proc = Process.Start(new ProcessStartInfo(fileName, arguments) { CreateNoWindow = true, UseShellExecute = false });
                    return proc;
                }
                Log_FileIsAbsent(fileName);
            }
            catch (System.ComponentModel.Win32Exception winEx)
            {
                /// 1223 = operation was canceled by the user
                if (winEx.NativeErrorCode == 1223)
                {
                    Log_OperationCanceled(fileName);
                }
                else
                {
                    Log_Exception(fileName, winEx.Message);
                }
            }
            catch (Exception ex)
            {
                Log_Exception(fileName, ex.Message);
            }
            return null;
        }

        public static Process StartAs(string fileName, string arguments, string workingDir = null, ProcessWindowStyle windowStyle = ProcessWindowStyle.Normal)
        {
            try
            {
                if (File.Exists(fileName))
                {
                    var startInfo = new ProcessStartInfo(fileName, arguments);
                    startInfo.CreateNoWindow = true;
                    // Shell execution is required for the "runas" verb, which requests elevation.
                    // Declining the prompt surfaces as Win32Exception 1223.
                    startInfo.UseShellExecute = true;
                    startInfo.Verb = "runas";
                    startInfo.WindowStyle = windowStyle;

                    // A working directory is applied only when it exists. Otherwise the default is
                    // kept.
                    if (!string.IsNullOrEmpty(workingDir) && Directory.Exists(workingDir))
                    {
                        startInfo.WorkingDirectory = workingDir;
                    }

                    return Process.Start(startInfo);
                }
                Log_FileIsAbsent(fileName);
            }
            catch (System.ComponentModel.Win32Exception winEx)
            {
                /// 1223 = operation was canceled by the user
                if (winEx.NativeErrorCode == 1223)
                {
                    Log_OperationCanceled(fileName);
                }
                else
                {
                    Log_Exception(fileName, winEx.Message);
                }
            }
            catch (Exception ex)
            {
                Log_Exception(fileName, ex.Message);
            }
            return null;
        }

        public static int StartAndWait(string fileName, string arguments)
        {
            try
            {
                if (File.Exists(fileName))
                {
                    Process p = new Process
                    {
                        StartInfo =
                        {
                            FileName = fileName,
                            Arguments = arguments,
                            CreateNoWindow = true,
                            UseShellExecute = false
                        }
                    };
                    p.Start();
                    // Blocks the calling thread until the process exits and returns its exit code.
                    // -1 is returned when the file is missing or the start fails.
                    p.WaitForExit();
                    return p.ExitCode;
                }
                Log_FileIsAbsent(fileName);
            }
            catch (System.ComponentModel.Win32Exception winEx)
            {
                /// 1223 = operation was canceled by the user
                if (winEx.NativeErrorCode == 1223)
                {
                    Log_OperationCanceled(fileName);
                }
                else
                {
                    Log_Exception(fileName, winEx.Message);
                }
            }
            catch (Exception ex)
            {
                Log_Exception(fileName, ex.Message);
            }
            return -1;
        }

        /// <summary>
        /// Starts the executable from the same dir, where executting code is stored
        /// i.e. executable name without any path. path is description by Assembly
        /// </summary>
        /// <param name="fileName">name of file</param>
        /// <param name="arguments">arguments to pass</param>
        /// <returns>The process</returns>
        public static Process StartFromAssemblyLocation(string fileName, string arguments)
        {
            return Start(AdjustExecutablePath(fileName), arguments);
        }

        public static Process StartAsFromAssemblyLocation(string fileName, string arguments)
        {
            return StartAs(AdjustExecutablePath(fileName), arguments, null, ProcessWindowStyle.Normal);
        }

        /// <summary>
        /// Starts the executable from the same dir, where executting code is stored
        /// i.e. executable name without any path. path is description by Assembly
        /// </summary>
        /// <param name="fileName">name of file</param>
        /// <param name="arguments">arguments to pass</param>
        /// <returns>The exit code</returns>
        public static int StartAndWaitFromAssemblyLocation(string fileName, string arguments)
        {
            return StartAndWait(AdjustExecutablePath(fileName), arguments);
        }

        /// <summary>
        /// Starts an executable on the user desktop instead of as a service.
        /// </summary>
        public static int StartInActiveSession(string fileName, string arguments)
        {
            // Unlike the other start methods there is no existence check here. The session id
            // comes from DetectCurrentUserSessionId, which gives 0 when no live user session is
            // found.
            string file = AdjustExecutablePath(fileName);
            try
            {
                return Impersonate.StartInSession(file, arguments, (uint)GlobalFunctions.DetectCurrentUserSessionId());
            }
            catch (System.ComponentModel.Win32Exception winEx)
            {
                // 1223 = operation was canceled by the user
                if (winEx.NativeErrorCode == 1223)
                {
                    Log_OperationCanceled(fileName);
                }
                else
                {
                    Log_Exception(fileName, winEx.Message);
                }
            }
            catch (Exception ex)
            {
                Log_Exception(fileName, ex.Message);
            }
            return -1;
        }

        public static Process ShowInBrowser(string url)
        {
            try
            {
                // Shell execution hands the URL to whatever handler is registered for it. Failures
                // are logged and give null.
                return Process.Start(new ProcessStartInfo{FileName = url, UseShellExecute = true});
            }
            catch (Exception exception)
            {
                Dalrotia.Optimizer.Common.Tools.Log.Error(Dalrotia.Optimizer.Common.Tools.LogModule.Core, "Can't open url: " + url + ", Exception: " + exception.Message);
            }
            return null;
        }

        /// <summary>
        /// Splits cmd into target and arguments with FileUtils and runs it through the shell, so it
        /// may show windows and error dialogs. The logged working directory is empty because none
        /// is set.
        /// </summary>
        public static Process ShellExec(string cmd)
        {
            try
            {
                //non silent execution, may report errors and be able to display windows
                ProcessStartInfo ps = new ProcessStartInfo
                {
                    FileName = FileUtils.GetCmdTarget(cmd),
                    Arguments = FileUtils.GetCmdArguments(cmd),
                    UseShellExecute = true
                };

                Dalrotia.Optimizer.Common.Tools.Log.Verbose(Dalrotia.Optimizer.Common.Tools.LogModule.Core, "Starting " + ps.FileName + " with args " + ps.Arguments + " in " + ps.WorkingDirectory);
                return Process.Start(ps);
            }
            catch (Exception ex)
            {
                Log_Exception(cmd, ex.Message);
            }
            return null;
        }

        private static void Log_FileIsAbsent(string fileName)
        {
            Dalrotia.Optimizer.Common.Tools.Log.Error(Dalrotia.Optimizer.Common.Tools.LogModule.Unknown, string.Format("Can't start file {0}, since it doesn't exist", fileName));
        }

        /// <summary>
        /// Shared error format used by every start method, naming the file and the exception
        /// message.
        /// </summary>
        private static void Log_Exception(string fileName, string message)
        {
            Dalrotia.Optimizer.Common.Tools.Log.Error(Dalrotia.Optimizer.Common.Tools.LogModule.Unknown, string.Format("Can't start file {0} because of {1} ", fileName, message));
        }

        private static void Log_OperationCanceled(string fileName)
        {
            Dalrotia.Optimizer.Common.Tools.Log.Warning(Dalrotia.Optimizer.Common.Tools.LogModule.Unknown, string.Format("Can't start file {0} because operation was canceled", fileName));
        }
    }
}
