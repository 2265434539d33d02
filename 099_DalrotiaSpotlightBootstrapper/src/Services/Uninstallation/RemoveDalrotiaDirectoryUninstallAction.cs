/*
 * After a successful uninstall, removes the product folder under Program Files. A folder with no
 * files or subfolders is deleted at once. Otherwise every file and subfolder is scheduled for
 * deletion after reboot, except those under Browser. The folder itself is scheduled only when
 * nothing inside it was kept back.
 */
using System;
using System.IO;
using System.Linq;
using Dalrotia.Spotlight.Bootstrapper.Engine;
using Dalrotia.Spotlight.Bootstrapper.Engine.Helper;
using DryIocAttributes;

namespace Dalrotia.Spotlight.Bootstrapper.Services.Uninstallation
{
    [ExportEx(typeof(IPostUninstallAction))]
    internal sealed class RemoveDalrotiaDirectoryUninstallAction : IPostUninstallAction
    {
        private readonly IFileSystemUtils _fileSystem;
        private readonly string _path;

        public RemoveDalrotiaDirectoryUninstallAction(IEnvironment environment, IFileSystemUtils fileSystem)
        {
            _fileSystem = fileSystem;
            // Built from the Program Files path plus "Dalrotia", so every file and folder path
            // beneath it contains "Dalrotia\".
            _path = Path.Combine(environment.ProgramFilesPath, "Dalrotia");
        }

        /// <summary>
        /// Searches recursively; a single nested file or empty subfolder is enough to make it
        /// non-empty.
        /// </summary>
        private bool IsEmpty => Exists && !_fileSystem.GetFiles(_path, "*", SearchOption.AllDirectories).Any() && !_fileSystem.GetDirectories(_path, "*", SearchOption.AllDirectories).Any();
        private bool Exists => _fileSystem.DirectoryExists(_path);

        public void Execute(EngineOperationResult operationResult)
        {
            if (operationResult != EngineOperationResult.Success || !Exists)
            {
                return;
            }

            if (IsEmpty)
            {
                _fileSystem.DeleteDirectory(_path, true);
                return;
            }

            // Both calls always run, so files and folders outside Browser are scheduled even when
            // a Browser entry was found among the files.
            var filesDeleted = ScheduleDeleteAfterReboot(_fileSystem.GetFiles(_path, "*", SearchOption.AllDirectories));
            var directoriesDeleted = ScheduleDeleteAfterReboot(_fileSystem.GetDirectories(_path, "*", SearchOption.AllDirectories));

            // Scheduling the root while Browser content stays behind is skipped, so a kept file is
            // not left inside a folder marked for deletion.
            if (filesDeleted && directoriesDeleted)
            {
                _fileSystem.ScheduleDeleteAfterReboot(_path);
            }
        }

        private bool ScheduleDeleteAfterReboot(string[] paths)
        {
            var success = true;
            foreach (var path in paths)
            {
                // A forbidden entry makes the result false, but the loop carries on scheduling the
                // remaining paths.
                if (IsDeletionForbidden(path))
                {
                    success = false;
                    continue;
                }

                _fileSystem.ScheduleDeleteAfterReboot(path);
            }

            return success;
        }

        /// <summary>
        /// Takes the part of the path after the first "Dalrotia\" and forbids anything starting with
        /// Browser, e.g. "C:\Program Files\Dalrotia\Browser\a.dll" gives "Browser\a.dll".
        /// </summary>
        private static bool IsDeletionForbidden(string path)
        {
            const string productFolderName = "Dalrotia\\";
            var relativePath = path.Substring(path.IndexOf(productFolderName, StringComparison.Ordinal) + productFolderName.Length);
            // The Browser folder itself gives "Browser" and is also forbidden; the check is a
            // prefix match, so any name starting with Browser counts.
            return relativePath.StartsWith("Browser");
        }
    }
}
