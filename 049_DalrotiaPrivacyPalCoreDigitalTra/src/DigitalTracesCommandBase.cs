using System;
using System.IO;
using Dalrotia.Optimizer.Common.Tools;
using Dalrotia.Optimizer.Common.Native;
using Dalrotia.PrivacyPal.Core.BackendInterfaces;
using Dalrotia.PrivacyPal.Core.CommonUtils;
using Dalrotia.PrivacyPal.Core.Database;
using Dalrotia.Optimizer.Infrastructure.Database; // PrivacyPal's own copy of this library is missing: the Optimizer one (034) serves
using Microsoft.Practices.Unity;
using TimestampHelper = Dalrotia.PrivacyPal.Core.CommonUtils.TimestampHelper;

namespace Dalrotia.PrivacyPal.Core.DigitalTraces
{
    /// <summary>
    /// Base class for the digital traces cleaning commands
    /// </summary>
    public abstract class DigitalTracesCommandBase : IDigitalTracesCommand
    {
        /// <summary>
        /// Win32 file attribute bits, tested against the attributes stored by the scan.
        /// </summary>
        protected const long FILE_ATTRIBUTE_DIRECTORY = 0x00000010;
        private const long FILE_ATTRIBUTE_REPARSE_POINT = 0x400;

        protected StaticExclusions StatExclusions;
        protected DynamicExclusions DynExclusions;

        #region Dependencies

        /// <summary>
        /// The Unity container.
        /// </summary>
        [Dependency]
        public IUnityContainer Container { get; set; }

        /// <summary>
        /// Object for accessing the database
        /// </summary>
        [Dependency]
        public IDatabaseService DatabaseService { get; set; }

        /// <summary>
        /// Object for accessing the file system.
        /// </summary>
        [Dependency]
        public IFileSystemBackend FileSystemBackend { get; set; }

        #endregion


        #region Constructors

        public DigitalTracesCommandBase()
        {
            Log.Info(LogModule.Common, "Started " + GetType().Name);
        }

        #endregion

        /// <summary>
        /// Sets progress, in percentages
        /// </summary>
        /// <param name="value">new progress value </param>
        protected void UpdateProgress(int value)
        {
            // Clamped to the 0..100 range before it is written out.
            if (value < 0)
                value = 0;
            else if (value > 100)
                value = 100;

            Log.Verbose(LogModule.Cleaner, "Setting progress: " + value);
            // Progress goes to standard output, one number per line.
            Console.WriteLine(value);
        }

        //Transforms the unix timestamp into a UTC database date string
        protected string ToDateTime(long unixTimestamp)
        {
            return TableHelper.FromDateTime(TimestampHelper.UnixTimestampToDateTime(unixTimestamp).ToUniversalTime());
        }

        ///<summary>
        /// Delets the recursive directories while adding the undeleted ones to DynamicExclusions.
        ///</summary>
        ///<param name="path">The path of the root directory</param>
        protected void DeleteDirectoryResursive(String path)
        {
            // Children are removed before the parent, since a directory can only be deleted once
            // it is empty. Anything that will not delete becomes a dynamic exclusion.
            try
            {
                foreach (var subpath in Directory.GetDirectories(path))
                    if ((File.GetAttributes(subpath) & FileAttributes.ReparsePoint) == 0)
                        DeleteDirectoryResursive(subpath);
                foreach (var file in Directory.GetFiles(path))
                {
                    // The file may have disappeared since it was listed; a file that is already
                    // gone is not an exclusion.
                    if (FileSystemBackend.FileExists(file))
                        if (!FileSystemBackend.DeleteFile(file))
                            DynExclusions.Add(file);
                }
                if (!FileSystemBackend.DeleteDirectory(path))
                {
                    Log.Info(LogModule.DigitalTraces, "Directory is added to exclusions");
                    DynExclusions.Add(path);
                }
            }
            catch (Exception e)
            {
                // An exception stops the rest of this directory, but the error is not passed up,
                // so sibling directories keep going.
                Log.Warning(LogModule.Cleaner, String.Format("Cannot delete directory {0}: {1}", path, e.Message));
            }
        }
        ///<summary>
        /// Determines the type of the item, (file or directory) and calls the appropriate recurring or simple method to delete it.
        /// If the file cannont be deleted, it is added to DynamicsExclusions.
        ///</summary>
        ///<param name="fileName">The file name</param>
        ///<param name="attributes">the attributes associated with the file</param>
        protected void DeleteItem(String fileName, long attributes = 0)
        {

            try
            {
                // Reparse points such as junctions are treated as single entries and never
                // recursed, so the walk cannot follow a link out of the tree. With attributes of 0
                // the path is always handled as a file.
                if ((attributes & FILE_ATTRIBUTE_DIRECTORY) != 0 && (attributes & FILE_ATTRIBUTE_REPARSE_POINT) == 0 &&
                    FileSystemBackend.DirectoryExists(fileName))
                {
                    Log.Verbose(LogModule.Cleaner, String.Format("Deleting folder {0}", fileName));
                    DeleteDirectoryResursive(fileName);
                }
                else
                {
                    Log.Verbose(LogModule.Cleaner, String.Format("Deleting file {0}", fileName));
                    // A path that no longer exists is skipped without being recorded.
                    if (FileSystemBackend.FileExists(fileName))
                    {
                        if (!FileSystemBackend.DeleteFile(fileName))
                        {
                            Log.Info(LogModule.DigitalTraces, "File is added to exclusions");
                            DynExclusions.Add(fileName);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Log.Error(LogModule.Cleaner, String.Format("Cannot delete item {0}: {1}", fileName, e.Message));
            }
        }

        /// <summary>
        /// Only failures are handled. A failed session item excludes its whole database file, while
        /// storage and URL cache failures are only logged.
        /// </summary>
        protected void ResultCallback(ApiPrivacy.BrowserPrivacyV1ScanItem item, bool result)
        {
            if (result)
                return;

            switch (item.Content)
            {
                case ApiPrivacy.CommonV1BrowserContent.Session:
                    // Can't clean, add to exclusions
                    DynExclusions.Add(item.DatabaseName);
                    break;

                case ApiPrivacy.CommonV1BrowserContent.Storage:
                    Log.Error(LogModule.DigitalTraces, String.Format("Can't clean {0}, item: {1}\\{2}", item.Content, item.RegistryPath, item.RegistryValue));
                    break;

                case ApiPrivacy.CommonV1BrowserContent.UrlCache:
                    Log.Error(LogModule.DigitalTraces, String.Format("Can't clean {0}, item: {1}", item.Content, item.UrlCacheName));
                    break;
            }
        }

        #region IDigitalTracesCommand implementation

        /// <summary>
        /// The implementation of the cancel flag. When set to true, the command should exit.
        /// </summary>
        public bool Cancelled { get; set; }

        /// <summary>
        /// Fresh exclusion holders are created for each run, so dynamic exclusions never leak from
        /// one execution into the next.
        /// </summary>
        public bool Execute(Int32 sessionId)
        {
            Cancelled = false;

            StatExclusions = new StaticExclusions(Container);
            DynExclusions = new DynamicExclusions(DatabaseService);

            try
            {
                return DoExecute(sessionId);
            }
            catch (Exception e)
            {
                Log.Error(LogModule.Cleaner, "Unhandled error while executing command: " + e.Message);
                return false;
            }
        }

        protected abstract bool DoExecute(Int32 sessionId);
        #endregion
    }
}
