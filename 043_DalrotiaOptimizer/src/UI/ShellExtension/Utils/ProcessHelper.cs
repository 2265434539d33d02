/*
 * Starts an executable without shell execution and asks for no window. Bare file names are
 * resolved against the directory of this assembly. Null is returned when the file does not exist
 * or the start fails.
 */
using System.Diagnostics;
using System.IO;
using System.Reflection;

namespace Dalrotia.Optimizer.UI.ShellExtension.Utils {
    public static class ProcessHelper {
        private static string AdjustExecutablePath(string executable) {
            try {
                // GetDirectoryName("app.exe") returns "", so a bare name falls through to be
                // combined with the assembly folder, while "C:\x\app.exe" is kept as it is. A path
                // that throws is combined as well.
                if (Path.GetDirectoryName(executable) != "") {
                    return executable;
                }
            }
            catch {
            }

            return Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), executable);
        }

        public static Process Start(string fileName, string arguments) {
            try {
                // A missing file returns null instead of throwing.
                if (File.Exists(fileName))
                    return Process.Start(new ProcessStartInfo(fileName, arguments) { CreateNoWindow = true, UseShellExecute = false });
            }
            catch {
                return null;
            }

            return null;
        }

        public static Process StartFromAssemblyLocation(string fileName, string arguments) {
            var exePath = AdjustExecutablePath(fileName);

            return Start(exePath, arguments);
        }
    }
}
