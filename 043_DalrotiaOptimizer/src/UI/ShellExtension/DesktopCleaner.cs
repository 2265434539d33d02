using System;
using System.Linq;
using System.Runtime.InteropServices;
using System.IO;
using Dalrotia.Optimizer.UI.ShellExtension.Text;

using Dalrotia.Optimizer.Common.Tools;
using Dalrotia.Optimizer.DesktopCleaner;

namespace Dalrotia.Optimizer.UI.ShellExtension
{
    /// <summary>
    /// A helper class to handle the required consolidation / cleanup operations.
    /// Wraps all necessary interop routines.
    /// </summary>
    public class DesktopCleaner
    {
        [DllImport("Shell32.dll")]
        static extern int SHChangeNotify(int eventId, int flags, IntPtr item1, IntPtr item2);

        private string GetDesktopPath()
        {
            return Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
        }

        /// <summary>
        /// Notifys the Shell that some Folders changed, so that it can do its thing
        /// </summary>
        private void NotifyChanged()
        {
            // Associations-changed with flush makes the shell refresh its views, so moved items
            // disappear from the desktop view.
            const int saneValue = 0x08000000; // SHCNE_ASSOCCHANGED
            const int saneValue2 = 0x1000; // SHCNF_FLUSH

            SHChangeNotify(saneValue, saneValue2, IntPtr.Zero, IntPtr.Zero);
        }

        #region Consolidate Backend

        /// <summary>
        /// Moves a directory into another one (like a Move command)
        /// </summary>
        /// <param name="sourceDirectory">The folder to move</param>
        /// <param name="targetDirectory">The destination folder</param>
        private void MoveDirectory(string sourceDirectory, string targetDirectory)
        {
            try
            {
                var source = new DirectoryInfo(sourceDirectory);
                var target = new DirectoryInfo(targetDirectory);
                MoveDirectory(source, target);
            }
            catch (Exception ex)
            {
                LogErrorMoving("directory", sourceDirectory, targetDirectory, ex);
            }
        }

        /// <summary>
        /// Moves a directory into another one (like a Move command)
        /// </summary>
        /// <param name="source">The folder to move</param>
        /// <param name="target">The destination folder</param>
        private void MoveDirectory(DirectoryInfo source, DirectoryInfo target)
        {
            // error handling if recursion kicks in
            var sourcePrefix = source.FullName.TrimEnd('\\') + "\\";
            // Moving a folder into itself or into one of its own descendants is refused. The
            // prefix ends in a backslash, so a sibling such as "Dir2" does not count as inside
            // "Dir".
            if (target.FullName.Equals(source.FullName, StringComparison.InvariantCultureIgnoreCase) ||
                target.FullName.StartsWith(sourcePrefix, StringComparison.InvariantCultureIgnoreCase))
            {
                Log.Warning(LogModule.Application, "Can't move a directory to one of its subdirectories");
                try
                {
                    // The backup container created for this move sits under the source, so
                    // removing it here undoes that. Directory.Delete only succeeds on an empty
                    // folder.
                    Directory.Delete(target.FullName);
                }
                catch (Exception)
                {
                }
                return;
            }

            // Check if the target directory exists, if not, create it.
            Directory.CreateDirectory(target.FullName);

            // The source keeps its name under the target. If a folder with that name already
            // exists there, MoveTo fails and the error is logged, so nothing is merged.
            var newTargetSubdir = Path.Combine(target.FullName, source.Name);

            // move the directory
            try
            {
                source.MoveTo(newTargetSubdir);
            }
            catch (Exception ex)
            {
                LogErrorMoving("directory", source.FullName, newTargetSubdir, ex);
            }
        }

        /// <summary>
        /// Moves a file into another directory.
        /// </summary>
        /// <param name="sourceFile">Full filename of the file to move</param>
        /// <param name="targetDirectory">The target directory</param>
        private void MoveFile(string sourceFile, string targetDirectory)
        {
            try
            {
                var source = new FileInfo(sourceFile);
                var target = new DirectoryInfo(targetDirectory);
                MoveFile(source, target);
            }
            catch (Exception ex)
            {
                LogErrorMoving("directory", sourceFile, targetDirectory, ex);
            }
        }

        /// <summary>
        /// Moves a file into another folder
        /// </summary>
        /// <param name="source">The source file</param>
        /// <param name="target">The target directory</param>
        private void MoveFile(FileInfo source, DirectoryInfo target)
        {
            // Check if the target directory exists, if not, create it.
            Directory.CreateDirectory(target.FullName);

            var newFileTargetName = Path.Combine(target.FullName, source.Name);
            // move the file
            try
            {
                // An existing file with the same name in the target makes MoveTo throw, and the
                // error is logged without overwriting.
                source.MoveTo(newFileTargetName);
            }
            catch (Exception ex)
            {
                LogErrorMoving("file", source.FullName, newFileTargetName, ex);
            }

        }

        /// <summary>
        /// Consolidates a whole directory/ Moving all its contents to a new directory
        /// </summary>
        /// <param name="sourceDirectory">The directory to consolidate</param>
        /// <param name="targetName">The name of the target container directory (can be locale specific string)</param>
        public void ConsolidateWhole(string sourceDirectory, string targetName)
        {
            // The container is created inside the source folder itself. Files are moved before
            // folders, which matters below.
            string newDirectory = CreateTarget(ShellContextMenu.DesktopCleanerUserComprehensiveDirName, sourceDirectory, targetName);

            var source = new DirectoryInfo(sourceDirectory);
            foreach (var fi in source.GetFiles())
            {
                try
                {
                    MoveFile(fi.FullName, newDirectory);
                }
                catch (Exception ex)
                {
                    LogError("Error Moving Files in Consolidate Whole", ex);
                }

            }
            // The container folder is itself one of the source's subfolders here, and
            // MoveDirectory's self-check is what keeps it from being moved into itself.
            foreach (var di in source.GetDirectories())
            {
                try
                {
                    MoveDirectory(di.FullName, newDirectory);
                }
                catch (Exception ex)
                {
                    LogError("Error Moving Directories in Consolidate Whole", ex);
                }
            }

            NotifyChanged();
        }

        /// <summary>
        /// Moves all files that are of the selected type into the target container directory
        /// </summary>
        /// <param name="fileType">The type of file to move</param>
        /// <param name="sourceDirectory">The directory to source the files from</param>
        /// <param name="targetName">The name of the target container directory (can be locale specific string)</param>
        public void ConsolidateByExtension(DesktopCleanerFileTypeCategory fileType, string sourceDirectory, string targetName)
        {
            string newDirectory = CreateTarget(
                CategoryToString(fileType),
                sourceDirectory,
                targetName);

            var source = new DirectoryInfo(sourceDirectory);

            foreach (var fi in source.GetFiles())
            {
                // The extension list is loaded from disk for every file. Matching is on the
                // lowercased extension, so list entries must be lowercase and start with a dot.
                if (!DesktopCleanerFileTypes.GetExtensions(fileType).Contains(fi.Extension.ToLower()))
                {
                    continue;
                }

                try
                {
                    MoveFile(fi.FullName, newDirectory);
                }
                catch (Exception ex)
                {
                    LogError("Error Moving Files in Consolidate by Extension", ex);
                }
            }

            NotifyChanged();
        }

        /// <summary>
        /// Consolidates files based on their creation date
        /// </summary>
        /// <param name="criteria">Wether the files were created or last accessed</param>
        /// <param name="daysOld">Files that are older then this nrof days</param>
        /// <param name="sourceDirectory">The directory to source the files from</param>
        /// <param name="targetName">The name of the target container directory (can be locale specific string)</param>
        public void ConsolidateByTime(TimeCategory criteria, int daysOld, string sourceDirectory, string targetName)
        {
            // create target directory
            string newDirectory = CreateTarget(
                CategoryToString(criteria),
                sourceDirectory,
                targetName);

            var source = new DirectoryInfo(sourceDirectory);
            foreach (var fi in source.GetFiles())
            {
                // decide which timestamp to use to determine age of files
                if (criteria == TimeCategory.OldCreated)
                {
                    // Only items older than daysOld days are moved. With daysOld at 0, anything
                    // stamped before now qualifies.
                    if (fi.CreationTimeUtc >= DateTime.UtcNow.AddDays(-daysOld))
                        continue;
                }
                else if (criteria == TimeCategory.OldAccessed)
                {
                    if (fi.LastAccessTimeUtc >= DateTime.UtcNow.AddDays(-daysOld))
                        continue;
                }
                else
                {
                    // An unsupported criteria value throws out of the method, after the container
                    // folder has already been created.
                    throw new ArgumentException();
                }

                // File qualifies to be moved into container
                try
                {
                    MoveFile(fi.FullName, newDirectory);
                }
                catch (Exception)
                {

                }
            }

            foreach (var di in source.GetDirectories())
            {
                // decide which timestamp to use to determine age of files
                if (criteria == TimeCategory.OldCreated)
                {
                    if (di.CreationTimeUtc >= DateTime.UtcNow.AddDays(-daysOld))
                        continue;
                }
                else if (criteria == TimeCategory.OldAccessed)
                {
                    if (di.LastAccessTimeUtc >= DateTime.UtcNow.AddDays(-daysOld))
                        continue;
                }
                else
                {
                    throw new ArgumentException();
                }

                // Directory qualifies to be moved into container
                try
                {
                    MoveDirectory(di.FullName, newDirectory);
                }
                catch (Exception)
                {

                }
            }

            // notify
            NotifyChanged();
        }
        /// <summary>
        /// Moves all selected items into the specified target directory
        /// </summary>
        /// <param name="items">The paths of the selected items</param>
        /// <param name="targetName">The name of the target container directory (can be locale specific string)</param>
        public void ConsolidateSelectedItems(System.Collections.Generic.IEnumerable<string> items, string targetName)
        {
            // The container goes next to the first selected item. items must not be empty, because
            // First() throws on an empty sequence.
            string newDirectory = CreateTarget(ShellContextMenu.DesktopCleanerUserSelectedDirName, Path.GetDirectoryName(items.First()), targetName);
            foreach (string selectedItem in items)
            {
                try
                {
                    if (File.Exists(selectedItem))
                    {
                        MoveFile(selectedItem, newDirectory);
                    }
                    else if (Directory.Exists(selectedItem))
                    {
                        MoveDirectory(selectedItem, newDirectory);
                    }
                    else
                    {
                        // Items that vanished after being selected are logged, and the remaining
                        // items are still processed.
                        throw new Exception(string.Format("unknown type of selected item ({0})", selectedItem));
                    }
                }
                catch (Exception ex)
                {
                    LogError("Error Moving Items in Consolidate Selected", ex);
                }
            }

            NotifyChanged();
        }

        /// <summary>
        /// Handles the creation of target directory
        /// </summary>
        /// <param name="consolidationType"></param>
        /// <param name="baseDir"></param>
        /// <param name="target"></param>
        /// <returns></returns>
        private string CreateTarget(string consolidationType, string baseDir, string target)
        {
            if(string.IsNullOrWhiteSpace(target))
            {
                target = ShellContextMenu.DesktopCleanerBackupsDirName;
            }
            var restoreDirectory = Path.Combine(baseDir, target);
            try
            {
                Directory.CreateDirectory(restoreDirectory);
            }
            catch (Exception ex)
            {
                LogError("Error creating backup folder directory: "+ target, ex);
            }

            // create new target consolidation directory
            var newDirectoryName = string.Format(DateTime.Now.ToString(ShellContextMenu.DesktopCleanerDestinationDirName), consolidationType);
            string newDirectory = Path.Combine(restoreDirectory, newDirectoryName);

            if (Directory.Exists(newDirectory))
            {
                int collisionCount = 1;
                // On a name clash the first free suffix is used, for example "name (1)" and then
                // "name (2)". The check and the creation are separate steps, not one atomic
                // operation.
                while (Directory.Exists(string.Format("{0} ({1})", newDirectory, collisionCount)))
                    collisionCount++;
                newDirectory = string.Format("{0} ({1})", newDirectory, collisionCount);
            }

            // create directory (sub directories/ files will be created on demand as needed)
            try
            {
                Directory.CreateDirectory(newDirectory);
            }
            catch (Exception ex)
            {
                LogError("Error creating target directory", ex);
            }

            // The path is returned even if creating it failed. Later moves then try to create it
            // again and log their own errors.
            return newDirectory;
        }

        private string CategoryToString(DesktopCleanerFileTypeCategory category)
        {
            switch (category)
            {
                case DesktopCleanerFileTypeCategory.Documents:
                    return ShellContextMenu.DesktopCleanerUserDocumentsDirName;
                case DesktopCleanerFileTypeCategory.Images:
                    return ShellContextMenu.DesktopCleanerUserImagesDirName;
                default:
                    // Categories without a localized name fall back to the enum member's name.
                    return category.ToString();
            }
        }

        private string CategoryToString(TimeCategory category)
        {
            switch (category)
            {
                case TimeCategory.OldAccessed:
                    return ShellContextMenu.DesktopCleanerUserAccessedDirName;
                case TimeCategory.OldCreated:
                    return ShellContextMenu.DesktopCleanerUserCreatedDirName;
                default:
                    return category.ToString();
            }
        }
        private void LogError(string message, Exception exception)
        {
            Log.Error(LogModule.Application, message + ": " + exception);
        }

        private void LogErrorMoving(string entity, string src, string dst, Exception ex)
        {
            LogError(string.Format("Failed moving {0}\r\n\t\"{1}\" to\r\n\t\"{2}\",\r\n\terror", entity, src, dst), ex);
        }
        #endregion
    }
}
