/*
 * Moves items out of a source folder into a new folder whose name comes from the current date and
 * the consolidation type, placed under a backup folder inside that source folder, and then tells
 * Explorer to refresh. Each public Consolidate method first calls CreateTarget to build
 * "<source>\<targetName or default>\<dated name>", then picks files (and, for some modes,
 * subfolders) and hands each one to the string overload of MoveFile or MoveDirectory. Those
 * overloads wrap the paths and call the typed overloads, which create the target and move the item
 * into it under its own name. Each failure is logged by the move helpers and skipped, so the other
 * items still move. NotifyChanged runs once, after the loops.
 */
using Dalrotia.SystemSpeedup.DesktopCleaner;
using Dalrotia.SystemSpeedup.UI.ShellExtension.Properties;
using Dalrotia.SystemSpeedup.UI.ShellExtension.Text;
using Dalrotia.Optimizer.Common.Tools;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;

namespace Dalrotia.SystemSpeedup.UI.ShellExtension
{
    /// <summary>
    /// Holds no fields; every public call works only from its arguments and the ShellContextMenu
    /// text resources.
    /// </summary>
    public class DesktopCleaner
    {
        // Path functions


        private string GetDesktopPath()
        {
            return System.Environment.GetFolderPath(System.Environment.SpecialFolder.Desktop);
        }

        /// <summary>
        /// Shell32 entry point that posts a change event to the shell; the two item pointers are
        /// zero here because an association-change event names no item.
        /// </summary>
        [DllImport("Shell32.dll")]
        static extern int SHChangeNotify(int eventId, int flags, IntPtr item1, IntPtr item2);

        /// <summary>
        /// Change the cached shell data, such as the desktop shortcut icon not updated.
        /// </summary>
        private void NotifyChanged()
        {
            // http://msdn.microsoft.com/en-us/library/cc144089.aspx#shellchangenotify
            // Notify Explorer that the desktop item changed
            const Int32 SHCNE_ASSOCCHANGED = 0x08000000;
            const Int32 SHCNF_FLUSH = 0x1000;
            // An association-change event makes Explorer drop its cached icons, and the flush flag
            // makes the call wait until the event has been handed on, so the refresh happens
            // before the Consolidate method returns.
            SHChangeNotify(SHCNE_ASSOCCHANGED, SHCNF_FLUSH, IntPtr.Zero, IntPtr.Zero);
        }

        /// <summary>
        /// Errors from building the DirectoryInfo objects, or from creating the target in the typed
        /// overload (that step is outside its own try), land in this catch.
        /// </summary>
        private void MoveDirectory(string sourceDirectory, string targetDirectory)
        {
            try
            {
                var source = new DirectoryInfo(sourceDirectory);
                var target = new DirectoryInfo(targetDirectory);
                this.MoveDirectory(source, target);
            }
            catch (Exception exc)
            {
                this.LogErrorMoving("directory", sourceDirectory, targetDirectory, exc);
            }
        }

        /// <summary>
        /// Moves the source folder, keeping its name, into target; the prefix test compares
        /// case-insensitively and stops a folder being moved into itself or below itself.
        /// </summary>
        private void MoveDirectory(DirectoryInfo source, DirectoryInfo target)
        {
            // This matters because CreateTarget puts the target inside the source folder, so a
            // whole or time-based pass also lists the backup folder: for source
            // "...\Desktop\Backups" and target "...\Desktop\Backups\<dated>", the target starts
            // with the source path and the move is skipped.
            if (target.FullName.StartsWith(source.FullName, StringComparison.InvariantCultureIgnoreCase))
            {
                Log.Warning(LogModule.Application, "Can't move a directory to one of its subdirectories");
                try
                {
                    // This delete is not recursive, so it only succeeds while the dated folder is
                    // empty; if files were already moved into it, the IOException is swallowed and
                    // the files stay there.
                    Directory.Delete(target.FullName); // should be empty already
                }
                catch (Exception) { }

                return;
            }

            // This does nothing if the folder exists, and it recreates the target if the guard
            // above removed it while handling an earlier folder.
            Directory.CreateDirectory(target.FullName);
            var targetFullName = Path.Combine(target.FullName, source.Name);

            try
            {
                // DirectoryInfo.MoveTo throws if a folder of that name already exists at the
                // destination or if the destination is on another volume; the folder then stays
                // where it was and the error is logged.
                source.MoveTo(targetFullName);
            }
            catch (Exception exc)
            {
                this.LogErrorMoving("directory", source.FullName, targetFullName, exc);
            }
        }

        /// <summary>
        /// Same wrapping as the directory overload: path or target-creation errors are caught and
        /// logged here rather than passed to the caller.
        /// </summary>
        private void MoveFile(string sourceFile, string targetDirectory)
        {
            try
            {
                var source = new FileInfo(sourceFile);
                var target = new DirectoryInfo(targetDirectory);
                this.MoveFile(source, target);
            }
            catch (Exception exc)
            {
                this.LogErrorMoving("directory", sourceFile, targetDirectory, exc);
            }
        }

        private void MoveFile(FileInfo sourceFile, DirectoryInfo target)
        {
            Directory.CreateDirectory(target.FullName);
            // FileInfo.MoveTo with no overwrite flag throws when a file of the same name already
            // exists in the target, so a name clash leaves the source file in place and is logged.
            var targetFullName = Path.Combine(target.FullName, sourceFile.Name);

            try
            {
                sourceFile.MoveTo(targetFullName);
            }
            catch (Exception exc)
            {
                this.LogErrorMoving("file", sourceFile.FullName, targetFullName, exc);
            }
        }

        /// <summary>
        /// Files are moved before folders. Both GetFiles and GetDirectories return arrays taken up
        /// front, so moving items during the loops does not change what is listed. The backup
        /// folder shows up in the folder list and is left alone by the guard in the typed
        /// MoveDirectory.
        /// </summary>
        public void ConsolidateWhole(string sourceDirectory, string targetName)
        {
            var target = this.CreateTarget(ShellContextMenu.DesktopCleanerUserComprehensiveDirName, sourceDirectory, targetName);
            var dr = new DirectoryInfo(sourceDirectory);
            foreach (var file in dr.GetFiles())
            {
                try
                {
                    this.MoveFile(file.FullName, target);
                }
                catch (Exception exc)
                {
                    LogError("Error Moving Files in Consolidate Whole",exc);
                }
            }

            foreach (var directory in dr.GetDirectories())
            {
                try
                {
                    this.MoveDirectory(directory.FullName, target);
                }
                catch (Exception exc)
                {
                    LogError("Error Moving Directories in Consolidate Whole", exc);
                }
            }
            NotifyChanged();
        }

        public void ConsolidateByExtension(DesktopCleanerFileTypeCategory fileType, string sourceDirectory, string targetName)
        {
            var target = this.CreateTarget(this.CategoryToString(fileType), sourceDirectory, targetName);
            var dr = new DirectoryInfo(sourceDirectory);
            foreach (var file in dr.GetFiles())
            {
                // File.Extension includes the dot and is lowercased, so "Report.PDF" becomes
                // ".pdf" and matches the default list. List.Contains then compares exactly.
                // GetExtensions runs once for each file, so the list (and any custom file) is read
                // again every time. Only top-level files are checked; subfolders stay put.
                if (DesktopCleanerFileTypes.GetExtensions(fileType).Contains(file.Extension.ToLower()))
                {
                    try
                    {
                        this.MoveFile(file.FullName, target);
                    }
                    catch (Exception exc)
                    {
                        LogError("Error Moving Files in Consolidate by Extension", exc);
                    }
                }
            }
            NotifyChanged();
        }

        /// <summary>
        /// An item moves when its UTC time is earlier than now minus daysOld days. With daysOld 30,
        /// a file created 31 days ago moves and one created 29 days ago stays. Zero selects
        /// everything older than now, and a negative value puts the cutoff in the future. The
        /// cutoff is worked out again for each item.
        /// </summary>
        public void ConsolidateByTime(TimeCategory criteria, int daysOld, string sourceDirectory, string targetName)
        {
            var target = this.CreateTarget(this.CategoryToString(criteria), sourceDirectory, targetName);
            var dr = new DirectoryInfo(sourceDirectory);
            foreach (var file in dr.GetFiles())
            {
                if (criteria == TimeCategory.OldCreated)
                {
                    if ((file.CreationTimeUtc) < DateTime.UtcNow.AddDays(daysOld * -1))
                    {
                        try
                        {
                            this.MoveFile(file.FullName, target);
                        }
                        catch (Exception) { }
                    }
                }
                else if (criteria == TimeCategory.OldAccessed)
                {
                    if ((file.LastAccessTimeUtc) < DateTime.UtcNow.AddDays(daysOld * -1))
                    {
                        try
                        {
                            this.MoveFile(file.FullName, target);
                        }
                        catch (Exception) { }
                    }
                }
                else
                {
                    // An unsupported criteria value throws on the first item, after CreateTarget
                    // has already made the dated folder. A source folder with no files and no
                    // subfolders never reaches this throw.
                    throw new ArgumentException();
                }
            }

            // The backup folder is among these folders; if it is old enough to match, the guard in
            // the typed MoveDirectory keeps it from being moved into itself.
            foreach (var directory in dr.GetDirectories())
            {
                if (criteria == TimeCategory.OldCreated)
                {
                    if ((directory.CreationTimeUtc) < DateTime.UtcNow.AddDays(daysOld * -1))
                    {
                        try
                        {
                            this.MoveDirectory(directory.FullName, target);
                        }
                        catch (Exception) { }
                    }
                }
                else if (criteria == TimeCategory.OldAccessed)
                {
                    if ((directory.LastAccessTimeUtc) < DateTime.UtcNow.AddDays(daysOld * -1))
                    {
                        try
                        {
                            this.MoveDirectory(directory.FullName, target);
                        }
                        catch (Exception) { }
                    }
                }
                else
                {
                    throw new ArgumentException();
                }
            }
            NotifyChanged();
        }

        public void ConsolidateSelectedItems(IEnumerable<string> items, string targetName)
        {
            // The target goes next to the first item, and items from other folders are moved there
            // too; an empty sequence makes First throw before any folder is created.
            var target = this.CreateTarget(ShellContextMenu.DesktopCleanerUserSelectedDirName, Path.GetDirectoryName(items.First()), targetName);
            foreach (var item in items)
            {
                try
                {
                    // A path that is neither an existing file nor an existing folder raises an
                    // exception that the catch below logs, and the loop goes on to the next item.
                    if (File.Exists(item))
                        this.MoveFile(item, target);
                    else if (Directory.Exists(item))
                        this.MoveDirectory(item, target);
                    else
                        throw new Exception(string.Format("unknown type of selected item ({0})", item));
                }
                catch (Exception exc)
                {
                    LogError("Error Moving Items in Consolidate Selected",exc);
                }
            }
            NotifyChanged();
        }

        /// <summary>
        /// Returns the full path of the new dated folder, even when creating it fails. In that case
        /// the later moves fail one by one and are logged.
        /// </summary>
        private string CreateTarget(string consolidationType, string baseDir, string target)
        {
            // No input give --> defaul name (prevent users from overriding the file system root)
            if (string.IsNullOrWhiteSpace(target))
            {
                // Path.Combine drops baseDir entirely when target is a rooted path, so only an
                // empty name is replaced here.
                target = ShellContextMenu.DesktopCleanerBackupsDirName;
            }

            // Create an intermediate directory
            var targetDir = Path.Combine(baseDir, target);
            try
            {
                // A failure here is only logged, because the CreateDirectory call below would also
                // create this parent folder.
                Directory.CreateDirectory(targetDir);
            }
            catch (Exception exc)
            {
                LogError("Error creating backup folder directory: " + target, exc);
            }

            // Create the destination directory with date as current date + type of selection as folder name.
            var consolidationDir = string.Format(DateTime.Now.ToString(ShellContextMenu.DesktopCleanerDestinationDirName), consolidationType);
            var fullName = Path.Combine(targetDir, consolidationDir);
            if (Directory.Exists(fullName))
            {
                int i = 1;
                // Finds the first free suffix. If "X" and "X (1)" both exist, the loop stops at 2
                // and the folder becomes "X (2)".
                while (Directory.Exists(string.Format("{0} ({1})", fullName, i)))
                {
                    i++;
                }

                fullName = string.Format("{0} ({1})", fullName, i);
            }

            // Create the folder
            try
            {
                Directory.CreateDirectory(fullName);
            }
            catch (Exception exc)
            {
                LogError("Error creating target directory", exc);
            }

            return fullName;
        }

        /// <summary>
        /// Turns a category into the localized folder name from the resources; any other value
        /// falls back to the enum member's name.
        /// </summary>
        private string CategoryToString(DesktopCleanerFileTypeCategory category)
        {
            switch (category)
            {
                case DesktopCleanerFileTypeCategory.Documents:
                    return ShellContextMenu.DesktopCleanerUserDocumentsDirName;

                case DesktopCleanerFileTypeCategory.Images:
                    return ShellContextMenu.DesktopCleanerUserImagesDirName;

                default:
                    return category.ToString();
            }
        }

        private string CategoryToString(TimeCategory category)
        {
            switch (category)
            {
                case TimeCategory.OldCreated:
                    return ShellContextMenu.DesktopCleanerUserCreatedDirName;

                case TimeCategory.OldAccessed:
                    return ShellContextMenu.DesktopCleanerUserAccessedDirName;

                default:
                    return category.ToString();
            }
        }

        private void LogError(string message, Exception exception)
        {
            // The exception is formatted with ToString, so the log line carries its type, message
            // and stack trace, not only the message.
            Log.Error(LogModule.Application, $"{message}: {exception}");
        }
        private void LogErrorMoving(string entity, string src, string dst, Exception ex)
        {
            // Builds a message over several lines, with each path quoted on its own tab-indented
            // line, followed by ": " and the exception text.
            LogError(string.Format("Failed moving {0}\r\n\t\"{1}\" to\r\n\t\"{2}\",\r\n\terror", entity, src, dst), ex);
        }
    }
}
