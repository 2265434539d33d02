/*
 * Starts helper executables, resolving a bare file name against the folder of this assembly rather
 * than the host process's working directory. Start launches only a file that exists, with no shell
 * execution and no console window, and returns null for a missing file or a failed launch, so
 * callers must handle null.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;

namespace Dalrotia.SystemSpeedup.UI.ShellExtension.Utils
{
    public static class ProcessHelper
    {
        /// <summary>
        /// Explorer runs from C:\Windos\Explorer, so we need to calculate
        /// where the executable is.
        /// </summary>
        /// <param name="executable"></param>
        /// <returns></returns>
        private static string AdjustExecutablePath(string executable)
        {
            try
            {
                // "App.exe" has an empty directory part and is joined to the assembly folder,
                // while "C:\Tools\App.exe" is returned unchanged; if GetDirectoryName throws, the
                // name is also joined to the assembly folder.
                if (Path.GetDirectoryName(executable) != "")
                {
                    return executable;
                }
            }
            catch (Exception) { }

            return Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), executable);
        }

        public static Process Start(string fileName, string arguments)
        {
            try
            {
                if (File.Exists(fileName))
                {
                    // With UseShellExecute false, fileName must be an executable itself rather
                    // than a document opened through its association, and CreateNoWindow hides any
                    // console window.
                    return Process.Start(new ProcessStartInfo(fileName, arguments) { UseShellExecute = false, CreateNoWindow = true });
                }
            }
            catch (Exception)
            {
                return null;
            }

            return null;
        }

        public static Process StartFromAssemblyLocation(string fileName, string arguments)
        {
            return Start(AdjustExecutablePath(fileName), arguments);
        }
    }
}
