#region

using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;

using Dalrotia.Optimizer.Common.Tools;

#endregion

namespace Dalrotia.Optimizer.Core.Common.Library
{
    /// <summary>
    /// Provides file Utilities
    /// </summary>
    public static class FileUtils
    {
        /// <summary>
        /// P/Invoke used by the string overload below; it returns the length written without the
        /// terminator, or the needed size including the terminator when the buffer is too small, or
        /// 0 on failure.
        /// </summary>
        [DllImport("kernel32.dll", CharSet = CharSet.Auto, SetLastError = true)]
        private static extern int GetLongPathName(string shortPath, StringBuilder longPath, int longPathLength);

        /// <summary>
        /// Returns start of arguments position 
        /// </summary>
        /// <param name="cmd"></param>
        /// <returns></returns>
        private static int CmdArgumentsStartPos(string cmd)
        {
            var extensionsList = new[]
                {
                    ".exe ", ".lnk ", ".bat ", ".cmd ", ".ps1 ", ".vbs "
                };
            // A trailing space is appended so that each extension pattern, which ends in a space,
            // also matches when the extension comes last. Positions are measured in the trimmed
            // string, so leading whitespace in cmd shifts them against the caller's untrimmed
            // Substring.
            var cmdTail = cmd.Trim() + " ";

            // Return position after end of double quote or cmd/php/powershell/wscript/cscript
            if (cmdTail.StartsWith("\""))
            {
                // The search starts after the opening quote, so adding 2 turns the inner index
                // into the position just past the closing quote. With "\"C:\\a b\\x.exe\" -v" the
                // inner index is 12 and the result is 14. With no closing quote the inner index is
                // -1 and the result is 1.
                return cmdTail.Substring(1).IndexOf("\"", StringComparison.InvariantCultureIgnoreCase) + 2;
            }
            // For these script hosts and shells the host name alone counts as the target, and
            // everything after the first space is treated as arguments.
            if (cmdTail.StartsWith("wscript ", StringComparison.InvariantCultureIgnoreCase))
            {
                return cmdTail.IndexOf(' ');
            }
            if (cmdTail.StartsWith("cscript ", StringComparison.InvariantCultureIgnoreCase))
            {
                return cmdTail.IndexOf(' ');
            }
            if (cmdTail.StartsWith("cmd ", StringComparison.InvariantCultureIgnoreCase))
            {
                return cmdTail.IndexOf(' ');
            }
            if (cmdTail.StartsWith("powershell ", StringComparison.InvariantCultureIgnoreCase))
            {
                return cmdTail.IndexOf(' ');
            }

            // By default the target ends at the first space. This is replaced below when a known
            // extension appears later, which handles unquoted paths such as C:\Program
            // Files\x.exe.
            var result = cmdTail.IndexOf(" ", StringComparison.CurrentCultureIgnoreCase);
            var extPos = 0;
            // Keeps the smallest position greater than 0 at which any extension pattern occurs. A
            // match at index 0 is ignored, and that 0 also serves as the not-found marker.
            foreach (var curPos in from ext in extensionsList select cmdTail.ToLowerInvariant().IndexOf(ext, StringComparison.InvariantCulture) into curPos where curPos > 0 where (extPos == 0) || (curPos < extPos) select curPos)
            {
                extPos = curPos;
            }

            // When no extension is found the whole command is taken as the target, so the
            // arguments come back empty.
            if (extPos == 0)
            {
                // not found .exe or nothing with spaces 
                result = cmd.Length;
            }

            // seems we have spaces before extension
            if (extPos > 0 && extPos > result)
            {
                // The search restarts at the extension so that the split falls on the space right
                // after it. Because of the trailing space added above, that space always exists.
                result = cmdTail.IndexOf(" ", extPos, StringComparison.InvariantCultureIgnoreCase);
            }
            // A result of 0 or -1 falls back to the whole command, so Substring never receives a
            // negative length.
            return result > 0 ? result : cmd.Length;
        }

        /// <summary>
        /// Return cmd exe file name from command line (include path)
        /// </summary>
        /// <param name="cmd"></param>
        /// <returns></returns>
        public static string GetCmdTarget(string cmd)
        {
            if (string.IsNullOrEmpty(cmd)) return cmd;
            // Quotes are removed after the split, so a quoted path comes back bare. The result is
            // then resolved against PATH.
            var target = cmd.Substring(0, CmdArgumentsStartPos(cmd)).Trim().Replace("\"", string.Empty);
            return GetFullFileName(target);
        }

        /// <summary>
        /// Returns arguments from command line
        /// </summary>
        /// <param name="cmd"></param>
        /// <returns></returns>
        public static string GetCmdArguments(string cmd)
        {
            if (string.IsNullOrEmpty(cmd)) return cmd;
            return cmd.Substring(CmdArgumentsStartPos(cmd)).Trim();
        }

        /// <summary>
        /// Combines cmd's target and arguments, quoting the target if it contains spaces.
        /// </summary>
        /// <param name="target"></param>
        /// <param name="args"></param>
        /// <returns></returns>
        public static string CombineTargetAndArgs(string target, string args)
        {
            // Only spaces trigger quoting. A target that already carries quotes gets them doubled.
            var result = target.Contains(' ') ? "\"" + target + "\"" : target;
            if (!string.IsNullOrWhiteSpace(args))
            {
                result = result + " " + args;
            }
            return result;
        }

        /// <summary>
        /// Finds full name of the file name (even it exists only in tree path)
        /// </summary>
        /// <param name="fileName">filename with or without path</param>
        /// <returns>first file name if App name located on path or incoming </returns>
        public static string GetFullFileName(string fileName)
        {
            if (string.IsNullOrEmpty(fileName)) return fileName;
            // Any backslash counts as an explicit path and is returned unchanged, without checking
            // that it exists.
            if (fileName.Contains('\\')) return fileName;

            try
            {
                var path = Environment.GetEnvironmentVariable("PATH");
                if (path != null)
                {
                    // The first PATH entry that matches wins, so PATH order decides the result.
                    // When the name has no extension, only ".exe" is tried as a fallback.
                    foreach (var prefixPath in path.Split(';'))
                    {
                        var appPathName = Path.Combine(prefixPath, fileName);
                        if (File.Exists(appPathName))
                            return appPathName;

                        if (!Path.HasExtension(appPathName) && File.Exists(appPathName + ".exe"))
                            return appPathName + ".exe";
                    }
                }
            }
            catch (Exception ex)
            {
                // Failures are logged, and the input is returned as given so callers still get
                // something usable.
                Log.Warning(LogModule.General, string.Format("Unable to get full file name for \"{0}\": {1}", fileName, ex.Message));
            }
            return fileName;
        }

        /// <summary>
        /// Checks if file name exist AND located in system paths
        /// </summary>
        /// <param name="fileName"></param>
        /// <returns></returns>
        public static bool FileExistsEnv(string fileName)
        {
            if (string.IsNullOrEmpty(fileName))
                return false;

            if (fileName.Contains('\\'))
                return File.Exists(fileName);

            var path = Environment.GetEnvironmentVariable("PATH");
            if (path == null)
                return false;

            // This is a PATH existence test only. Unlike GetFullFileName, it does not try an added
            // ".exe".
            foreach (var appPathName in path.Split(';').Select(prefixPath => Path.Combine(prefixPath, fileName)).Where(File.Exists))
                return true;

            return false;
        }

        public static bool FileExistsEnv(string fileName, bool checkRedir)
        {
            bool ret = FileExistsEnv(fileName);
            if (ret || checkRedir == false)
                return ret;
            IntPtr oldptr = IntPtr.Zero;
            // If redirection cannot be turned off, the method reports false instead of repeating
            // the first check.
            if (Wow64.Wow64DisableWow64FsRedirection(ref oldptr) == false)
                return false;
            try
            {
                ret = FileExistsEnv(fileName);
            }
            finally
            {
                // Redirection is restored in finally because it applies to the calling thread, and
                // leaving it off would change later file lookups on that thread.
                Wow64.Wow64RevertWow64FsRedirection(oldptr);
            }
            return ret;
        }

        /// <summary>
        /// Takes a filename/path trying to remove arguments if exist
        /// I.e.: Opera\withoutproctor.dll PCAlarmGuard.exe -> if only first one exist retuns True  
        /// </summary>
        /// <param name="filename"></param>
        /// <returns></returns>
        public static bool bruteForceFileExist(string filename)
        {
            if (string.IsNullOrWhiteSpace(filename))
                return false;
            if (File.Exists(filename))
                return true;
            var dir = Path.GetDirectoryName(filename);
            var fname = Path.GetFileName(filename);
            // The last space-separated word is dropped and the check is retried. Recursion stops
            // when the name has no space, or when its only space is at index 0.
            var tail = fname.LastIndexOf(' ');
            if (tail <= 0)
                return false;
            var newfname = fname.Substring(0, tail);

            // The directory is joined with a literal backslash. For a bare name with no directory,
            // dir is empty, so the next attempt becomes "\" plus the name.
            return bruteForceFileExist(dir + '\\' + newfname);
        }

        /// <summary>
        /// Maps a path under the 32-bit program files folder to the 64-bit one
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        public static string Adjust64Path(string path)
        {
            if (!Environment.Is64BitOperatingSystem)
                return path;
            var dirX86 = Environment.GetEnvironmentVariable("ProgramFiles(x86)");
            var dirNotX86 = Environment.GetEnvironmentVariable("ProgramW6432");
            if (string.IsNullOrEmpty(dirX86) || string.IsNullOrEmpty(dirNotX86))
                return path;
            // The prefix test ignores case, but the whole path is lowercased before the replace,
            // so everything after the folder comes back in lowercase.
            return path.StartsWith(dirX86, StringComparison.InvariantCultureIgnoreCase) ? path.ToLower().Replace(dirX86.ToLower(), dirNotX86) : path;
        }

        /// <summary>
        /// Returns list of directories
        /// </summary>
        /// <param name="path">Directory</param>
        /// <param name="searchPattern">Search file pattern for directories only</param>
        /// <param name="searchOption">Search sub directories or only top</param>
        /// <returns>List of directories matching search crieteria</returns>
        public static List<string> GetDirectories(string path, string searchPattern, SearchOption searchOption)
        {
            var result = new List<string>();

            try
            {
                // Any error gives an empty or partial list plus a log entry, so callers cannot
                // tell a failure from an empty folder.
                result.AddRange(Directory.GetDirectories(path, searchPattern, searchOption).ToList());
            }
            catch (Exception ex)
            {
                Log.Warning(LogModule.General, string.Format("Unable to get directories for pattern {0}: {1}", searchPattern, ex.Message));
            }

            return result;
        }

        /// <summary>
        /// Returns list of directories
        /// </summary>
        /// <param name="path">Directory</param>
        /// <returns>List of directories</returns>
        public static List<string> GetDirectories(string path)
        {
            var result = new List<string>();

            try
            {
                result.AddRange(Directory.GetDirectories(path).ToList());
            }
            catch (Exception ex)
            {
                Log.Warning(LogModule.General, "Unable to get directories: " + ex.Message);
            }

            return result;
        }

        /// <summary>
        /// Returns list of files
        /// </summary>
        /// <param name="path">Directory</param>
        /// <param name="searchPattern">Search file pattern for directories only</param>
        /// <returns>List of files</returns>
        public static List<string> GetFiles(string path, string searchPattern)
        {
            var result = new List<string>();

            try
            {
                result.AddRange(Directory.GetFiles(@path, searchPattern).ToList());
            }
            catch (Exception ex)
            {
                Log.Warning(LogModule.General, string.Format("Unable to get files for pattern {0}: {1}", searchPattern, ex.Message));
            }

            return result;
        }

        /// <summary>
        /// Returns list of files
        /// </summary>
        /// <param name="path">Directory</param>
        /// <returns>List of files</returns>
        public static List<string> GetFiles(string path)
        {
            var result = new List<string>();

            try
            {
                result.AddRange(Directory.GetFiles(@path).ToList());
            }
            catch (Exception ex)
            {
                Log.Warning(LogModule.General, string.Format("Unable to get files: {0}", ex.Message));
            }

            return result;
        }

        /// <summary>
        /// Deletes file and logs if file cannot be deleted without worries about exceptions
        /// </summary>
        /// <param name="fileName">File to delete</param>
        /// <returns>True if file is deleted, false otherwise</returns>
        public static bool DeleteFile(string fileName)
        {
            try
            {
                File.Delete(fileName);
                return true;
            }
            catch (Exception ex)
            {
                Log.Warning(LogModule.General, string.Format("Unable to delete file \"{0}\": {1}", fileName, ex.Message));
                return false;
            }
        }

        /// <summary>
        /// Moves file and logs if file cannot be moved without worries about exceptions
        /// </summary>
        /// <param name="srcFileName">Source file name</param>
        /// <param name="dstFileName">Destination file name</param>
        /// <returns>True if file is moved, false otherwise</returns>
        public static bool MoveFile(string srcFileName, string dstFileName)
        {
            try
            {
                File.Move(srcFileName, dstFileName);
                return true;
            }
            catch (Exception ex)
            {
                Log.Warning(LogModule.General, string.Format("Unable to move file \"{0}\" to \"{1}\": {2}", srcFileName, dstFileName, ex.Message));
                return false;
            }
        }

        /// <summary>
        /// Creates directory and logs if directory cannot be created without worries about exceptions
        /// </summary>
        /// <param name="path">Directory to create</param>
        /// <returns>Information about directory</returns>
        public static DirectoryInfo CreateDirectory(string path)
        {
            try
            {
                // Returns null on failure instead of throwing, so callers must check for null.
                return Directory.CreateDirectory(path);
            }
            catch (Exception ex)
            {
                Log.Warning(LogModule.General, string.Format("Unable to create directory \"{0}\": {1}", path, ex.Message));
                return null;
            }
        }

        /// <summary>
        /// Creates the specified file, writes the specified string to the file, and then closes the file. If the target file already exists, it is overwritten, and logs if content cannot be written to file without worries about exceptions.
        /// </summary>
        /// <param name="path">The file to write to</param>
        /// <param name="content">The string to write to the file</param>
        /// <returns>True if content is written to file, false otherwise</returns>
        public static bool WriteAllTextToFile(string path, string content)
        {
            try
            {
                File.WriteAllText(path, content);
                return true;
            }
            catch (Exception ex)
            {
                Log.Warning(LogModule.General, string.Format("Unable to write all text to file \"{0}\": {1}", path, ex.Message));
            }

            return false;
        }

        /// <summary>
        /// Converts short path (i.e. C:\Progra~1) to a long form (i.e C:\Program Files)
        /// </summary>
        /// <param name="shortPath">Short file or directory name to convert</param>
        /// <returns>Long file or directory name</returns>
        public static string GetLongPathName(string shortPath)
        {
            try
            {
                // do not convert folders with no ~ in name
                if (!shortPath.Contains('~'))
                    return shortPath;

                // The first call uses a buffer of 1024. If the API reports more is needed, the
                // call is repeated once with exactly that capacity.
                var length = 1024;
                var stringBuilder = new StringBuilder(length);
                length = GetLongPathName(shortPath, stringBuilder, stringBuilder.Capacity);
                // A return value larger than the capacity means the buffer was too small, and that
                // value already includes the terminator.
                if (length > stringBuilder.Capacity)
                {
                    // the stringbuilder needs more space. Call it again with the correct buffer length
                    stringBuilder = new StringBuilder(length);
                    // On success the second call returns the length without the terminator, which
                    // is exactly Capacity - 1. Any other value means the call failed or the path
                    // changed in between.
                    length = GetLongPathName(shortPath, stringBuilder, stringBuilder.Capacity);

                    // error handling
                    if (length != stringBuilder.Capacity - 1)
                        return shortPath;
                }
                else if (length == 0)
                    return shortPath;

                return stringBuilder.ToString();
            }
            catch
            {
                return shortPath;
            }
        }

        /// <summary>
        /// Returns the <see cref="string"/> containing the file name with extension of the <paramref name="path"/>
        /// </summary>
        /// <param name="path">The full file path</param>
        /// <returns>The file name and extension (or an empty string)</returns>
        public static string GetFileName(string path)
        {
            try
            {
                return Path.GetFileName(path);
            }
            catch (PathTooLongException)
            {
                // This fallback splits only on '\\'. With no backslash, LastIndexOf gives -1, so
                // the whole string is returned.
                return path.Substring(path.LastIndexOf('\\') + 1);
            }
        }

        /// <summary>
        /// Returns the <see cref="string"/> containing directory name entries of <paramref name="path"/>.
        /// </summary>
        /// <param name="path">The full file path</param>
        /// <returns>A new <see cref="string"/> which contains the directory name (or an empty string).</returns>
        public static string GetDirectoryName(string path)
        {
            try
            {
                return Path.GetDirectoryName(path);
            }
            catch (PathTooLongException)
            {
                // With no backslash, LastIndexOf gives -1 and Remove throws. This differs from
                // GetFileName's fallback.
                return path.Remove(path.LastIndexOf('\\'));
            }
        }

        /// <summary>
        /// Delete the extension from the file name
        /// </summary>
        /// <param name="fileName">The file name (with extension).</param>
        /// <returns>The file name without extension</returns>
        public static string CutFileExtension(string fileName)
        {
            var pos = fileName.LastIndexOf('.');
            // A dot at index 0, as in ".profile", is treated as part of the name, not as an
            // extension.
            if (pos < 1)
                return fileName;
            return fileName.Substring(0, pos);
        }

        /// <summary>
        /// Returns file information
        /// </summary>
        /// <param name="fileName">File name</param>
        /// <returns>File information</returns>
        private static FileVersionInfo GetFileInformation(string fileName)
        {
            FileVersionInfo ret = null;
            try
            {
                // The first lookup runs without touching redirection. Only when it yields nothing
                // is the redirection-disabled lookup tried.
                if (FileExistsEnv(fileName, false))
                {
                    ret = FileVersionInfo.GetVersionInfo(GetFullFileName(fileName));
                }
                if (ret == null && FileExistsEnv(fileName, true))
                {
                    IntPtr oldptr = IntPtr.Zero;
                    if (Wow64.Wow64DisableWow64FsRedirection(ref oldptr))
                    {
                        try
                        {
                            ret = FileVersionInfo.GetVersionInfo(GetFullFileName(fileName));
                        }
                        finally
                        {
                            Wow64.Wow64RevertWow64FsRedirection(oldptr);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Error(LogModule.Service, string.Format("Cannot get file information for {0}: {1}", fileName, ex.Message));
                ret = null;
            }
            return ret;
        }

        /// <summary>
        /// Returns file publisher
        /// </summary>
        /// <param name="fileName">File name</param>
        /// <returns>File publisher</returns>
        public static string GetFilePublisher(string fileName)
        {
            var versionInfo = GetFileInformation(fileName);
            if (versionInfo == null)
                return string.Empty;
            if (!string.IsNullOrEmpty(versionInfo.CompanyName))
                return versionInfo.CompanyName;
            return string.Empty;
        }
    }
}
