using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using Dalrotia.Optimizer.Common.Tools;

namespace Dalrotia.SystemSpeedup.Core.Common.Library
{
    public static class FileUtils
    {
        [DllImport("kernel32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern int GetLongPathName(string shortPath, StringBuilder longPath, int longPathLength);

        /// <summary>
        /// Returns the index where the arguments begin. For example, "notepad.exe a.txt" gives 11,
        /// the space after ".exe", so the target is "notepad.exe" and the arguments are "a.txt".
        /// </summary>
        private static int CmdArgumentsStartPos(string cmd)
        {
            // special case: quoted string start with double quotes
            string[] endings = { ".exe ", ".lnk ", ".bat ", ".cmd ", ".ps1 ", ".vbs " };

            // The trailing space lets an extension at the very end, such as "x.exe", match the
            // ".exe " ending.
            string commandLine = (cmd.Trim() + " ");

            // skip starting quote to fix quoted strings
            if (commandLine.StartsWith("\""))
            {
                // The result points just past the closing quote. For "\"C:\\a b.exe\" x", the
                // quote found in the substring is at 9, so this returns 11. Without a closing
                // quote, IndexOf gives -1 and the result is 1.
                return commandLine.Substring(1).IndexOf("\"", StringComparison.InvariantCultureIgnoreCase) + 2;
            }

            // skip first word if terminal
            if (commandLine.StartsWith("wscript ", StringComparison.InvariantCultureIgnoreCase))
            {
                // For script hosts and shells, only the first word is the target and the rest,
                // including the script path, counts as arguments.
                return commandLine.IndexOf(' ');
            }

            if (commandLine.StartsWith("cscript ", StringComparison.InvariantCultureIgnoreCase))
            {
                return commandLine.IndexOf(' ');
            }

            if (commandLine.StartsWith("cmd ", StringComparison.InvariantCultureIgnoreCase))
            {
                return commandLine.IndexOf(' ');
            }

            if (commandLine.StartsWith("powershell ", StringComparison.InvariantCultureIgnoreCase))
            {
                return commandLine.IndexOf(' ');
            }

            // we try to find a space before an ending in the first position
            var premScanPst = commandLine.IndexOf(" ", StringComparison.CurrentCultureIgnoreCase);

            // find minimum endings position
            var minEndPos = 0;
            foreach (var e in endings)
            {
                var idx = commandLine.ToLowerInvariant().IndexOf(e, StringComparison.InvariantCulture);
                // An ending at index 0 is skipped because the file name before it would be empty.
                if (idx > 0)
                {
                    if (minEndPos == 0 || idx < minEndPos)
                    {
                        minEndPos = idx;
                    }
                }
            }

            // if there are no endings found we return end of string as the premScanPos
            if (minEndPos == 0)
            {
                // cmd.Length can be shorter than commandLine because of the trim, so with no
                // ending the whole command is taken as the target.
                premScanPst = cmd.Length;
            }

            // if we found an ending and there is a space before, which is futher to the left then we find the next
            // space after the istFoundsEndingPos and we return it
            if (minEndPos > 0 && minEndPos > premScanPst)
            {
                // A space that comes before the extension belongs to the path, for example "C:\\My
                // App\\a.exe -x"; so the search moves on to the space after the extension.
                premScanPst = commandLine.IndexOf(" ", minEndPos, StringComparison.InvariantCultureIgnoreCase);
            }

            // if we could still not find a space, then return the end of the string
            if (premScanPst <= 0)
            {
                return cmd.Length;
            }

            return premScanPst;
        }

        public static string GetCmdTarget(string cmd)
        {
            if (string.IsNullOrEmpty(cmd))
            {
                return cmd;
            }

            var target =
                cmd.Substring(0, CmdArgumentsStartPos(cmd)).Trim()
                    .Replace("\"", string.Empty);
            // check if file needs full name
            target = GetFullFileName(target);

            return target;
        }

        public static string GetCmdArguments(string cmd)
        {
            if (string.IsNullOrEmpty(cmd))
            {
                return cmd;
            }

            var args = cmd.Substring(CmdArgumentsStartPos(cmd)).Trim();
            return args;
        }

        public static string CombineTargetAndArgs(string target, string args)
        {
            // Quoted only when the target has a space, so the result splits back the same way
            // through the quote rule in CmdArgumentsStartPos.
            string combined = (target.Contains(' ')) ? "\"" + target + "\"" : target;
            if (!string.IsNullOrWhiteSpace(args))
            {
                combined += " " + args;
            }
            return combined;
        }

        public static string GetFullFileName(string fileName)
        {
            if (string.IsNullOrEmpty(fileName))
            {
                return fileName;
            }

            // we do some basic path checking to avoid exceptions from APIs
            if (fileName.Contains('\\'))
            {
                return fileName;
            }

            try
            {
                var path = Environment.GetEnvironmentVariable("PATH");
                if (path == null)
                {
                    return fileName;
                }

                var parts = path.Split(';');

                foreach (var part in parts)
                {
                    var possibleName = Path.Combine(part, fileName);

                    if (File.Exists(possibleName))
                    {
                        return possibleName;
                    }
                    // A bare name with no extension also matches name.exe; other executable
                    // extensions are not tried.
                    if (!Path.HasExtension(possibleName) && File.Exists(possibleName + ".exe"))
                    {
                        return possibleName + ".exe";
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Warning(LogModule.General,
                    $"Unable to get full file name for \"{fileName}\": {ex.Message}");
            }
            return fileName;
        }

        public static bool FileExistsEnv(string fileName)
        {
            if (string.IsNullOrEmpty(fileName))
            {
                return false;
            }

            // we do some basic path checking to avoid exceptions from APIs
            if (fileName.Contains('\\'))
            {
                return File.Exists(fileName);
            }

            var path = Environment.GetEnvironmentVariable("PATH");
            if (path == null)
            {
                return false;
            }

            var parts = path.Split(';');

            foreach (var part in parts)
            {
                if (File.Exists(Path.Combine(part, fileName)))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// The second check runs only if the first fails and checkRedir is set; if redirection
        /// cannot be turned off, the result is false even on a 32-bit OS.
        /// </summary>
        public static bool FileExistsEnv(string fileName, bool checkRedir)
        {
            var result = FileExistsEnv(fileName);

            if (result || checkRedir == false)
            {
                return result;
            }

            // check if it's a native application as it could be using a redirect, which is not visible to us
            var oldVal = IntPtr.Zero;

            // we need to disable the file redirection for both in order to get the correct value, *if* we're running on 64bits
            if (Wow64.Wow64DisableWow64FsRedirection(ref oldVal) == false)
            {
                return false;
            }

            try
            {
                result = FileExistsEnv(fileName);
            }
            finally
            {
                // Redirection is put back in finally because it applies to the whole thread;
                // leaving it off would affect other file access on the thread.
                Wow64.Wow64RevertWow64FsRedirection(oldVal);
            }
            return result;
        }

        /// <summary>
        /// Cuts the last space-separated word off the file name again and again until a file
        /// matches. For example, "C:\\x\\Defrag -a -b" tries "Defrag -a" and then "Defrag".
        /// </summary>
        public static bool BruteForceFileExist(string filename)
        {
            /*
             * Check for diskeeper on Windows 2008: 
             * apparently no extension is provided (only 'Defrag')
             */
            if (string.IsNullOrWhiteSpace(filename))
            {
                return false;
            }

            if (File.Exists(filename))
            {
                return true;
            }
            var path = Path.GetDirectoryName(filename);
            var fileName = Path.GetFileName(filename);
            var startName = fileName.LastIndexOf(' ');
            if (startName <= 0)
            {
                return false;
            }

            var cFileName = fileName.Substring(0, startName);

            return BruteForceFileExist(path + "\\" + cFileName);
        }

        public static string Adjust64Path(string path)
        {
            // this is done in order to account for the fact that a 32bit app will have the Program Files 
            // env var redirected to Program Files (x86)
            if (Environment.Is64BitOperatingSystem == false)
            {
                return path;
            }
            var programFolder = Environment.GetEnvironmentVariable("ProgramFiles(x86)");
            var progFolder2 = Environment.GetEnvironmentVariable("ProgramW6432");

            if (string.IsNullOrEmpty(programFolder) || string.IsNullOrEmpty(progFolder2))
            {
                return path;
            }
            if (path.StartsWith(programFolder, StringComparison.InvariantCultureIgnoreCase))
            {
                // The path is lowercased before the replace, so the result loses its original
                // casing apart from the substituted folder.
                return path.ToLower().Replace(programFolder.ToLower(), progFolder2);
            }

            return path;
        }

        /// <summary>
        ///     Returns a list with all the folders in the path.
        /// </summary>
        public static List<string> GetDirectories(string path, string searchPattern, SearchOption searchOption)
        {
            var dirs = new List<string>();
            try
            { 
                dirs.AddRange(Directory.GetDirectories(path, searchPattern, searchOption).ToList());
            }
            catch (Exception ex)
            {
                Log.Warning(LogModule.General, $"Unable to get directories for pattern {searchPattern}: {ex.Message}");
            }
            return dirs;
        }

        public static List<string> GetDirectories(string path)
        {
            var dirs = new List<string>();
            try
            {
                dirs.AddRange(Directory.GetDirectories(path).ToList());
            }
            catch (Exception ex)
            {
                Log.Warning(LogModule.General, "Unable to get directories: " + ex.Message);
            }
            return dirs;
        }

        /// <summary>
        ///     Returns a list with all the files in the path.
        /// </summary>
        public static List<string> GetFiles(string path, string searchPattern)
        {
            var files = new List<string>();
            try
            {
                files.AddRange(Directory.GetFiles(path, searchPattern).ToList());
            }
            catch (Exception ex)
            {
                Log.Warning(LogModule.General, $"Unable to get files for pattern {searchPattern}: {ex.Message}");
            }
            return files;
        }

        public static List<string> GetFiles(string path)
        {
            var files = new List<string>();
            try
            {
                files.AddRange(Directory.GetFiles(path).ToList());
            }
            catch (Exception ex)
            {
                Log.Warning(LogModule.General, $"Unable to get files: {ex.Message}");
            }
            return files;
        }

        /// <summary>
        ///     Deletes a file path.
        /// </summary>
        public static bool DeleteFile(string fileName)
        {
            try
            {
                File.Delete(fileName);
                return true;
            }
            catch (Exception ex)
            {
                Log.Warning(LogModule.General, $"Unable to delete file \"{fileName}\": {ex.Message}");
            }
            return false;
        }

        public static bool DeleteDirectory(string path)
        {
            try
            {
                Directory.Delete(path);
                return true;
            }
            catch (Exception ex)
            {
                Log.Warning(LogModule.General, $"Unable to delete directory \"{path}\": {ex.Message}");
            }
            return false;
        }

        /// <summary>
        ///     Moves a specified file to a new location.
        /// </summary>
        public static bool MoveFile(string srcFileName, string dstFileName)
        {
            try
            {
                File.Move(srcFileName, dstFileName);
                return true;
            }
            catch (Exception ex)
            {
                Log.Warning(LogModule.General, $"Unable to move file \"{srcFileName}\" to \"{dstFileName}\": {ex.Message}");
            }
            return false;
        }

        /// <summary>
        ///     Creates all directories and subdirectories in the specified path unless they already exist.
        /// </summary>
        public static DirectoryInfo CreateDirectory(string path)
        {
            try
            {
                return Directory.CreateDirectory(path);
            }
            catch (Exception ex)
            {
                Log.Warning(LogModule.General, $"Unable to create directory \"{path}\": {ex.Message}");
            }
            return null;
        }

        public static bool WriteAllTextToFile(string path, string content)
        {
            try
            {
                File.WriteAllText(path, content);
                return true;
            }
            catch (Exception ex)
            {
                Log.Warning(LogModule.General, $"Unable to write all text to file \"{path}\": {ex.Message}");
            }
            return false;
        }

        /// <summary>
        /// A shared static buffer: concurrent calls would overwrite each other's result.
        /// </summary>
        private static StringBuilder _longPath = new StringBuilder(512);

        public static string GetLongPathName(string shortPath)
        {
            try
            {
                if (!shortPath.Contains('~'))
                {
                    return shortPath;
                }

                _longPath.Clear();

                var len = GetLongPathName(shortPath, _longPath, _longPath.Capacity);
                // When the buffer is too small, the API returns the size needed including the
                // terminator, so on the second call success means len equals that size minus one.
                if (len > _longPath.Capacity)
                {
                    _longPath.Capacity = len;
                    len = GetLongPathName(shortPath, _longPath, _longPath.Capacity);

                    if (len != _longPath.Capacity - 1)
                    {
                        return shortPath;
                    }
                }
                else if (len == 0)
                {
                    return shortPath;
                }

                return _longPath.ToString();
            }
            catch
            {
                // unsupported OS or dll missing? simply return the short path
                return shortPath;
            }
        }

        public static string GetFileName(string path)
        {
            try
            {
                return Path.GetFileName(path);
            }
            catch (PathTooLongException)
            {
                // System.IO methods cannot handle long paths,
                // so we fallback to our own manual filename resolver here
                return path.Substring(path.LastIndexOf('\\') + 1);
            }
        }

        public static string GetDirectoryName(string path)
        {
            try
            {
                return Path.GetDirectoryName(path);
            }
            catch (PathTooLongException)
            {
                // System.IO methods cannot handle long paths,
                // so we fallback to our own manual dir name resolver here
                return path.Remove(path.LastIndexOf('\\'));
            }
        }

        public static string CutFileExtension(string fileName)
        {
            var lastDotIndex = fileName.LastIndexOf('.');

            // if file has an extension let's remove it 
            if (lastDotIndex >= 1)
                fileName = fileName.Substring(0, lastDotIndex);

            return fileName;
        }

        private static FileVersionInfo GetFileInformation(string fileName)
        {
            FileVersionInfo fileInfo = null;
            try
            {
                // the file or DLL is accessible by default
                if (FileExistsEnv(fileName, false))
                {
                    // GetVersionInfo is given the full name, as FileExistsEnv may have found the file
                    // through a PATH folder.
                    fileInfo = FileVersionInfo.GetVersionInfo(GetFullFileName(fileName));
                }

                // if it's not found we try to get it from redirect
                if (fileInfo == null)
                {
                    // check if it's a native application as it could be using a redirect, which is not visible to us
                    if (FileExistsEnv(fileName, true))
                    {
                        var oldVal = IntPtr.Zero;

                        // we need to disable the file redirection for both in order to get the correct value, *if* we're running on 64bits
                        if (Wow64.Wow64DisableWow64FsRedirection(ref oldVal))
                        {
                            try
                            {
                                fileInfo = FileVersionInfo.GetVersionInfo(GetFullFileName(fileName));
                            }
                            finally
                            {
                                Wow64.Wow64RevertWow64FsRedirection(oldVal);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Error(LogModule.Service, $"Cannot get file information for {fileName}: {ex.Message}");
            }

            return fileInfo;
        }

        public static string GetFilePublisher(string fileName)
        {
            var fileInfo = GetFileInformation(fileName);
            if (fileInfo == null)
                return string.Empty;

            if (!String.IsNullOrEmpty(fileInfo.CompanyName))
            {
                return fileInfo.CompanyName;
            }

            return string.Empty;
        }

        /// <summary>
        ///     Reads all lines of a file in non-exclusive mode. Other processes can read from and write to this file
        /// </summary>
        public static IEnumerable<string> ReadAllLinesNoLock(string path, Encoding encoding)
        {
            // FileShare.ReadWrite lets other processes keep writing; the file opens only when the
            // enumeration starts, because this is an iterator.
            using (var fs = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite, 0x1000, FileOptions.SequentialScan))
            {
                using (var sr = new StreamReader(fs, encoding))
                {
                    string line;

                    while ((line = sr.ReadLine()) != null)
                        yield return line;
                }
            }
        }
    }
}
