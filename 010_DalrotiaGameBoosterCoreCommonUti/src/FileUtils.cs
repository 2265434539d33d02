using System;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;

namespace Dalrotia.GameBooster.Core.CommonUtils
{
    /// <summary>
    /// helper methods for command handling
    /// </summary>
    public static class FileUtils
    {
        /// <summary>
        /// gets the file name, target of cmd, including path if supplied
        /// </summary>
        /// <param name="cmd">a command possibly containing the file name</param>
        /// <returns>file name target of cmd, including path if supplied</returns>
        public static string GetCmdTarget(string cmd)
        {
            if (string.IsNullOrEmpty(cmd))
                return cmd;

            cmd = cmd.Trim();

            // Quoted form: returns the text between the first two quotes. `""` gives the empty
            // string, and a missing closing quote gives the whole trimmed command.
            if (cmd[0] == '"')
            {
                var ipos = cmd.IndexOf('"', 1);
                if (ipos > 1)
                {
                    return cmd.Substring(1, ipos - 1);
                }
                return ipos == 1 ? "" : cmd;
            }
            
            var pos = cmd.IndexOf(' ');
            if (pos < 0)
                return cmd;
            var spath = cmd.Substring(0, pos);
            // Unquoted form: the first word wins if it exists as a file. Otherwise the longest
            // leading run of words that exists wins, down to two words. `C:\Program Files\G\g.exe
            // -w` yields `C:\Program Files\G\g.exe`.
            if (FileExistsEnv(spath, true))
                return spath;
            // find first possible/existing file name and use it
            var parts = cmd.Split(' ');
            // With two words, the first was already tried and both together are the whole command.
            if (parts.Length < 3)
                return cmd;
            pos = parts.Length - 1;
            for (; pos > 1; pos--)
            {
                spath = String.Join(" ", parts, 0, pos);
                if (FileExistsEnv(spath, true))
                    return spath;
            }
            return cmd;
        }

        /// <summary>
        /// gets the arguments of the file name 
        /// </summary>
        /// <param name="cmd">a command possibly containing the file name and args</param>
        /// <returns>file name command args</returns>
        public static string GetCmdArguments(string cmd)
        {
            if (string.IsNullOrEmpty(cmd))
                return cmd;
            cmd = cmd.Trim();
            string target = GetCmdTarget(cmd);
            // The search starts at the target's last character (unquoted) or inside it (quoted),
            // so the first space found follows the target. `"C:\a b\x.exe" -f` gives "-f". When
            // the target is the whole command, no space follows and the result is empty.
            int start = cmd.IndexOf(' ', target.Length - 1);
            if (start <= 0)
                return "";
            return cmd.Substring(start + 1);
        }

        /// <summary>
        /// returns the directory name of the specified file
        /// </summary>
        /// <param name="fileName">file name</param>
        /// <returns>the directory, "" if not found</returns>
        public static string GetFileDirectory(string fileName)
        {
            if (string.IsNullOrEmpty(fileName))
                return "";
            // A bare name is looked up in the PATH entries in order, and the first entry holding
            // the file wins.
            if (fileName.Contains('\\'))
                return Path.GetDirectoryName(fileName);
            var path = Environment.GetEnvironmentVariable("PATH");
            if (path == null)
                return "";
            foreach (var name in path.Split(';'))
            {
                if (FileExistsEnv(Path.Combine(name, fileName), true))
                    return name;
            }
            return "";
        }

        /// <summary>
        /// returns the directory name of the specified file
        /// </summary>
        /// <param name="fileName">file name</param>
        /// <returns>the directory, "" if not found</returns>
        public static string GetFullFileName(string fileName)
        {
            // A bare name not found on PATH comes back unchanged, since Path.Combine("", name) is
            // name. A null name throws.
            if (!fileName.Contains('\\'))
                return Path.Combine(GetFileDirectory(fileName), fileName);
            return fileName;
        }

        /// <summary>
        /// checks existence of file, applies environment path
        /// </summary>
        /// <param name="fileName">file name</param>
        /// <returns>true when file exists (fqfn or current env)</returns>
        public static bool FileExistsEnv(string fileName)
        {
            if (string.IsNullOrEmpty(fileName))
                return false;
            // Any backslash makes the name a path, with relative ones resolved against the current
            // directory, and PATH is not searched.
            if (fileName.Contains('\\'))
                return File.Exists(fileName);
            var path = Environment.GetEnvironmentVariable("PATH");
            if (path == null)
                return false;
            foreach (var name in path.Split(';'))
            {
                if (File.Exists(Path.Combine(name, fileName)))
                    return true;
            }
            return false;
        }

        /// <summary>
        /// checks existence of file, applies environment path
        /// </summary>
        /// <param name="fileName">file name</param>
        /// <param name="checkRedir">check for file redirection also</param>
        /// <returns>true when file exists (fqfn or current env)</returns>
        public static bool FileExistsEnv(string fileName, bool checkRedir)
        {
            bool found = FileExistsEnv(fileName);
            if (found || !checkRedir)
                return found;
            // Retries with WOW64 file-system redirection off, so a 32-bit process can see files
            // such as those in the real System32. If redirection cannot be switched off, the
            // result is false.
            IntPtr ptr = IntPtr.Zero;
            if (!Wow64.Wow64DisableWow64FsRedirection(ref ptr))
                return false;

            try
            {
                found = FileExistsEnv(fileName);
            }
            finally
            {
                // Restored in finally so later file access on this thread is redirected again even
                // if the check throws.
                Wow64.Wow64RevertWow64FsRedirection(ptr);
            }
            return found; 
        }

        /// <summary>
        /// checks for shortcut file extension
        /// </summary>
        /// <param name="fileName"></param>
        /// <returns>true if file extension is .lnk, false otherwise</returns>
        public static bool IsShortcut(string fileName)
        {
            if (string.IsNullOrEmpty(fileName))
                return false;
   
            return fileName.EndsWith(".lnk", StringComparison.InvariantCultureIgnoreCase);
        }

        /// <summary>
        /// Checks whether the given file is a cmd or batch file
        /// </summary>
        /// <param name="fileName"> The file to check</param>
        /// <returns>true if the fileName has the .bat or .cmd file extension</returns>
        public static bool IsBatOrCmd(string fileName)
        {
            if (string.IsNullOrEmpty(fileName))
                return false;

            return fileName.EndsWith(".bat", StringComparison.InvariantCultureIgnoreCase) ||
                   fileName.EndsWith(".cmd", StringComparison.InvariantCultureIgnoreCase);
        }

        /// <summary>
        /// checks for shortcut validity
        /// </summary>
        /// <param name="fileName"></param>
        /// <returns>true if shortcut exists and has an executable as target</returns>
        public static bool ShortcutTargetExists(string fileName)
        {
            Type t = Type.GetTypeFromCLSID(
                new Guid("72C24DD5-D70A-438B-8A42-98424B88AFB8")); //Windows Script Host Shell Object
            dynamic shell = Activator.CreateInstance(t);

            dynamic link = shell.CreateShortcut(fileName);

            var tgtPath = (string)link.TargetPath;
            if (FileExistsEnv(tgtPath, true))
                return true;
            // A target under the x86 Program Files folder is retried under the 64-bit one.
            tgtPath = Adjust64Path(tgtPath);
            return File.Exists(tgtPath);
        }

        /// <summary>
        /// adjusts 64 bit path
        /// </summary>
        /// <param name="path">source path</param>
        /// <returns>modified path</returns>
        public static string Adjust64Path(string path)
        {
            // Applies only on 64-bit Windows with both variables set. Otherwise the path is
            // unchanged.
            if (!Environment.Is64BitOperatingSystem)
                return path;
            var programFilesx86 = Environment.GetEnvironmentVariable("ProgramFiles(x86)");
            var programW6432 = Environment.GetEnvironmentVariable("ProgramW6432");
            if (string.IsNullOrEmpty(programFilesx86) || string.IsNullOrEmpty(programW6432))
                return path;
            if (path.StartsWith(programFilesx86, StringComparison.InvariantCultureIgnoreCase))
                return path.ToLower().Replace(programFilesx86.ToLower(), programW6432);
            return path;
        }
    }
}
