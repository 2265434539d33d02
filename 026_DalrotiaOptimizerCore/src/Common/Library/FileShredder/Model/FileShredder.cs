/*
 * Shreds a list of files and folders on a background task. The given paths are expanded into
 * single files and folders, and protected locations are filtered out. Each file is overwritten
 * with the passes of the chosen DeletionMethod, truncated, renamed and deleted; folders are
 * renamed and deleted after all files. Start resets the per-run state, then runs ExpandPathList
 * and DeleteItems twice, files before folders. Cancel flags both this object and the method, and
 * outcomes are reported through the OnStart, OnProgress, OnDeleted, OnFailed and OnFinished
 * events.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;

using Dalrotia.Optimizer.Common.Tools;
using Dalrotia.Optimizer.Core.Common.Library.FileShredder.Model.PseudoRandomGenerators;

using System.IO;
using System.Reflection;

namespace Dalrotia.Optimizer.Core.Common.Library.FileShredder.Model
{
    public class FileShredder : IFileShredder
    {        
        // the number of times an item is tried to be renamed
        private const int RenameCounterLimit = 100000;

        #region fields

        /// <summary>
        /// Result of GetExclusion: None lets the item be shredded, Self refuses only the item, and
        /// SelfAndRecursive refuses a folder together with everything under it.
        /// </summary>
        private enum Exclusion
        {
            None = 0,
            Self = 1,
            SelfAndRecursive = 2
        }

        /// <summary>
        /// Path of the file being overwritten; DeleteFile sets it so that _deletionMethod_Progress
        /// can tag each progress report with it.
        /// </summary>
        private string _currentFileName = "";
        /// <summary>
        /// Set by Cancel and cleared by Start; checked before each item and after each overwrite.
        /// </summary>
        private bool _cancel;
        private Task _task;
        private string appInstalledDir = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
        /// <summary>
        /// A file with one of these attributes is refused itself, and a folder with one is refused
        /// with its contents, whatever deleteHiddenSystem says.
        /// </summary>
        private FileAttributes[] alwaysforbiddenTypes = new FileAttributes[] { FileAttributes.Device, FileAttributes.ReparsePoint };
        private FileAttributes[] semiForbiddenTypes = new FileAttributes[] { FileAttributes.System, FileAttributes.Hidden };
        /// <summary>
        /// Anything in or under these folders is refused; every other special folder only shields
        /// the folder itself.
        /// </summary>
        private Environment.SpecialFolder[] forbiddenFolders = new Environment.SpecialFolder[] { Environment.SpecialFolder.System, Environment.SpecialFolder.SystemX86, Environment.SpecialFolder.Windows, Environment.SpecialFolder.AdminTools };
        private DeletionMethod _deletionMethod;
        private List<string> _files = new List<string>();
        private List<string> _folders = new List<string>();
        /// <summary>
        /// Items not yet taken up by DeleteItems; whatever is left is handed to OnFinished.
        /// </summary>
        private List<string> _remaining = new List<string>();
        /// <summary>
        /// Only used when _shredSSD is false: decides whether an item on an SSD is reported as
        /// deleted (true) or failed with NoSsdShred (false).
        /// </summary>
        private bool _trimSSD;
        private bool _shredSSD;

        #endregion
        #region events

        public event FileShredderStartHandler OnStart;
        public event FileShredderFileProgressHandler OnProgress;
        public event FileShredderFileSuccessHandler OnDeleted;
        public event FileShredderFileFailedHandler OnFailed;
        public event FileShredderFinishedHandler OnFinished;

        #endregion
        #region public methods

        /// <summary>
        /// Does nothing unless a run is active. Setting both flags stops work between items, and
        /// also inside OverwriteWithPasses, which checks IsCanceled before each pass and each
        /// write.
        /// </summary>
        public void Cancel()
        {
            if (IsBusy())
            {
                _cancel = true;
                _deletionMethod.Cancel();
            }
        }

        public bool IsBusy()
        {
            return _task != null;
        }

        /// <summary>
        /// Returns false and does nothing while a run is active. Otherwise it resets the per-run
        /// state, hands the work to TaskFactory.Start and returns true.
        /// </summary>
        public bool Start(ShredderMethods method, List<string> paths, bool trimSSD, bool shredSSD, bool deleteHiddenSystem)
        {
            if (IsBusy())
            {
                return false;
            }

            // A method with no instance in the factory list yields null here, and the Reset below
            // then throws NullReferenceException.
            _deletionMethod = DeletionMethodFactory.GetSelectedDeletionMethod(method);
            _deletionMethod.Reset();
            _cancel = false;
            _currentFileName = "";
            _files = new List<string>();
            _folders = new List<string>();
            _remaining = new List<string>();
            _trimSSD = trimSSD;
            _shredSSD = shredSSD;

            _task = TaskFactory.Start(MethodBase.GetCurrentMethod().Name, () =>
            {
                // Registered before any overwrite; DeleteFileSystemObject later passes
                // GetSelectedRNDMGen() to every pass that has no value of its own.
                PseudoRNDMGenManager.Instance.RegisterPseudoRNDMGenerators(new PseudoRandomGenerators.RNGCryptoNumberGen(), true);
                ExpandPathList(paths, deleteHiddenSystem);
                // Distinct drops paths reached twice, e.g. when both C:\a and C:\a\x.txt were
                // passed in. Descending order puts a child such as C:\a\b before its parent C:\a,
                // so subfolders are handled before the folders that hold them.
                _files = _files.Distinct().OrderByDescending(f => f).ToList();
                _folders = _folders.Distinct().OrderByDescending(f => f).ToList();
                //calculate the total remaining items ro be deleted
                _remaining.AddRange(_files);
                _remaining.AddRange(_folders);

                DeleteItems(_files, true);
                DeleteItems(_folders, false);
                // Cleared before OnFinished, so a handler sees IsBusy as false and may call Start
                // again.
                _task = null;

                #region Null Operator
                if (OnFinished != null)
                {
                    // Holds only items never taken up, which is empty unless the run was canceled.
                    OnFinished(_remaining);
                }
                #endregion

            }, null);

            return true;
        }

        #endregion
        #region protected methods

        /// <summary>
        /// Walks each path recursively, adding acceptable files to _files and folders to _folders,
        /// and raising OnFailed for refused or missing paths. A folder tagged SelfAndRecursive is
        /// not entered.
        /// </summary>
        protected void ExpandPathList(IEnumerable<string> pathList, bool deleteHiddenSystem)
        {
            foreach (var aPath in pathList)
            {
                DirectoryInfo dir = new DirectoryInfo(aPath);

                if (File.Exists(aPath))
                {
                    // Starts as true, so a file whose access check throws is reported as
                    // FileNotAllowed instead of being queued.
                    bool exclude = true;
                    try
                    {
                        // Reading the ACL works as an access probe: if it throws, the exception is
                        // logged and GetExclusion is never reached.
                        File.GetAccessControl(aPath);
                        exclude = GetExclusion(aPath, deleteHiddenSystem) != Exclusion.None;
                    }
                    catch (Exception ex)
                    {
                        Log.Error(LogModule.Optimzier, ex.Message);
                    }
                    if (exclude)
                    {
                        #region Null Operator
                        if (OnFailed != null)
                        {
                            OnFailed(aPath, DeletionErrors.FileNotAllowed);
                        }
                        #endregion
                        continue;
                    }
                    _files.Add(aPath);
                }
                else if (Directory.Exists(aPath))
                {
                    try
                    {
                        Directory.GetAccessControl(aPath);
                    }
                    catch (Exception ex)
                    {
                        Log.Error(LogModule.Optimzier, ex.Message);
                        #region Null Operator       
                        if (OnFailed != null)
                        {
                            OnFailed(aPath, DeletionErrors.FolderNotAllowed);
                        }
                        #endregion
                        continue;
                    }

                    Exclusion exclude = GetExclusion(aPath, deleteHiddenSystem);
                    if (exclude == Exclusion.SelfAndRecursive)
                    {
                        #region Null Operator
                        if (OnFailed != null)
                        {
                            OnFailed(aPath, DeletionErrors.FolderNotAllowed);
                        }
                        #endregion
                        continue;
                    }
                    else if (exclude == Exclusion.Self)
                    {
                        #region Null Operator
                        if (OnFailed != null)
                        {
                            OnFailed(aPath, DeletionErrors.FolderNotAllowed);
                        }
                        #endregion
                    }
                    // Only an unrestricted folder is queued. A folder tagged Self is reported
                    // above but still walked below, so its contents can still be queued.
                    if (exclude == Exclusion.None)
                    {
                        _folders.Add(aPath);
                    }

                    try
                    {
                        DirectoryInfo dirInfo = new DirectoryInfo(aPath);
                        // Subfolders are expanded before this folder's files. If enumeration
                        // fails, the failure is logged and whatever in this folder had not yet
                        // been reached is skipped.
                        ExpandPathList(dirInfo.EnumerateDirectories().Select(d => d.FullName), deleteHiddenSystem);
                        ExpandPathList(dirInfo.EnumerateFiles().Select(d => d.FullName), deleteHiddenSystem);
                    }
                    catch(Exception ex)
                    {
                        Log.Error(LogModule.Optimzier, ex.Message);
                    }
                }
                else
                {
                    #region Null Operator
                    if (OnFailed != null)
                    {
                        OnFailed(aPath, DeletionErrors.FileNotFound);
                    }
                    #endregion
                }
            }
            #region Null Operator
            if (OnStart != null)
            {
                // Runs at the end of every call, the recursive ones included, so OnStart may fire
                // several times with the total length collected so far; the outermost call fires
                // last.
                OnStart(_files.Sum(f => new FileInfo(f).Length));
            }
            #endregion
        }
        /// <summary>
        /// Checks in order: forbidden attributes, hidden/system attributes when not allowed,
        /// profile and drive-root locations, the application folder, then special folders; the
        /// first match wins. For a file, the location checks use its containing folder, and an
        /// attribute hit yields only Self.
        /// </summary>
        private Exclusion GetExclusion(string item, bool canDelete_SH_attributed)
        {
            FileInfo fi = null;
            DirectoryInfo di = null;
            if (Directory.Exists(item))
            {
                di = new DirectoryInfo(item);
            }
            else
            {
                fi = new FileInfo(item);
                di = fi.Directory;
            }

            //check for reparse point attribute
            foreach (var attribute in alwaysforbiddenTypes)
            {
                if (fi != null)
                {
                    if (fi.Attributes.HasFlag(attribute))
                    {
                        return Exclusion.Self;
                    }
                }
                else
                {
                    if (di.Attributes.HasFlag(attribute))
                    {
                        return Exclusion.SelfAndRecursive;
                    }
                }
            }

            if (!canDelete_SH_attributed)
            {
                foreach (var attribute in semiForbiddenTypes)
                {
                    if (fi != null)
                    {
                        if (fi.Attributes.HasFlag(attribute))
                        {
                            return Exclusion.Self;
                        }
                    }
                    else
                    {
                        if (di.Attributes.HasFlag(attribute))
                        {
                            return Exclusion.SelfAndRecursive;
                        }
                    }
                }
            }
           
            //check for root
            if (di.Parent != null)
            {
                // Takes the profile's parent, e.g. C:\Users, as the profiles root. The folder
                // C:\Users\x is refused, and so is C:\Users\x\a.txt, because its folder sits
                // directly under the root. C:\Users\x\Docs\a.txt passes.
                DirectoryInfo user = new DirectoryInfo(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile));                
                if (string.Equals(di.Parent.FullName, user.Parent.FullName, StringComparison.OrdinalIgnoreCase))//C:\Users
                {
                    return Exclusion.SelfAndRecursive;
                }
            }
            else
            {
                // di has no parent only at a drive root: a folder such as D:\ is refused outright,
                // while a file lying directly on the root goes on to the checks below.
                if (fi == null)
                {
                    return Exclusion.SelfAndRecursive;
                }
            }

            //current application folder
            if (di.FullName.StartsWith(appInstalledDir, StringComparison.OrdinalIgnoreCase))
            {
                return Exclusion.SelfAndRecursive;
            }

            //Protect system paths
            foreach (Environment.SpecialFolder sFodler in Enum.GetValues(typeof(Environment.SpecialFolder)))
            {
                string aFolderPath = Environment.GetFolderPath(sFodler);

                // Special folders absent on this machine resolve to an empty string, which
                // StartsWith would match against every path, so they are skipped.
                if (String.IsNullOrWhiteSpace(aFolderPath))
                {
                    Log.Warning(LogModule.Optimzier, "cannot resolve special folder: " + sFodler);
                    continue;
                }

                // For example, with Windows at C:\Windows, C:\Windows\Temp\a.log is refused. A
                // non-forbidden folder such as Desktop is refused only when the item is that
                // folder itself, so the files inside it still pass.
                if (forbiddenFolders.Contains(sFodler) && di.FullName.StartsWith(aFolderPath, StringComparison.OrdinalIgnoreCase))
                {
                    return Exclusion.SelfAndRecursive;
                }
                else if (fi == null)
                {
                    if (string.Equals(di.FullName, aFolderPath, StringComparison.OrdinalIgnoreCase))
                    {
                        return Exclusion.SelfAndRecursive;
                    }
                }
            }
            return Exclusion.None;
        }
        /// <summary>
        /// For each item: stop once canceled, drop it from _remaining, refuse System items, apply
        /// the SSD rule, then shred it. Exceptions are turned into OnFailed codes, and except on
        /// cancel the original name is restored.
        /// </summary>
        protected void DeleteItems(IEnumerable<string> items, bool isFile)
        {
            //Progress
            _deletionMethod.Progress += new DeletionMethod.ProgressEventHandler(_deletionMethod_Progress);
            foreach (var aItem in items)
            {
                if (_cancel)
                {
                    break;
                }

                // Removed before the outcome is known, so an item that was attempted never stays
                // in _remaining, whether it succeeded or failed.
                _remaining.Remove(aItem);

                bool isSystemDir;
                try
                {
                    // System items are refused here even when deleteHiddenSystem let them through
                    // the expansion step.
                    isSystemDir = isFile ? (new FileInfo(aItem).Attributes.HasFlag(FileAttributes.System)) :
                                           (new DirectoryInfo(aItem).Attributes.HasFlag(FileAttributes.System));
                }
                catch (Exception ex)
                {
                    Log.Error(LogModule.Optimzier, ex.Message);
                    #region Null Operator
                    if (OnFailed != null)
                    {
                        OnFailed(aItem, isFile ? DeletionErrors.DeleteFileFailedOthers : DeletionErrors.DeleteDirectoryFailedOthers);
                    }
                    #endregion
                    continue;
                }
                if (isSystemDir)
                {
                    #region Null Operator
                    if (OnFailed != null)
                    {
                        OnFailed(aItem, isFile ? DeletionErrors.SystemFileAbort : DeletionErrors.SystemFolderAbort);
                    }
                    #endregion
                    continue;
                }
                if (!_shredSSD)
                {
                    string root = Path.GetPathRoot(aItem);
                    bool isSSD = DiskInfo.IsSSD(root[0]);
                    if (isSSD)
                    {
                        if (!_trimSSD)
                        {
                            #region Null Operator
                            if (OnFailed != null)
                            {
                                OnFailed(aItem, DeletionErrors.NoSsdShred);
                            }
                            #endregion
                            continue;
                        }
                        else
                        {
                            #region Null Operator
                            // With trimming chosen, the item is reported through OnDeleted, and
                            // nothing is overwritten, renamed or removed in this class.
                            if (OnDeleted != null)
                            {
                                OnDeleted(aItem);
                            }
                            #endregion
                            continue;
                        }
                    }
                }
                try
                {
                    if (isFile)
                    {
                        DeleteFile(aItem);
                    }
                    else
                    {
                        DeleteDirectory(aItem);
                    }
                }
                catch (UnauthorizedAccessException)
                {
                    #region Null Operator
                    if (OnFailed != null)
                    {
                        OnFailed(aItem, isFile ? DeletionErrors.PermissionDeniedFile : DeletionErrors.PermissionDeniedDir);
                    }
                    #endregion
                    // Rename rounds may already have moved the item before the failure, so this
                    // tries to bring back its original name.
                    RenameNameToOriginal(aItem, isFile);
                }
                catch (IOException)
                {
                    #region Null Operator
                    if (OnFailed != null)
                    {
                        OnFailed(aItem, isFile ? DeletionErrors.PermissionDeniedFile : DeletionErrors.PermissionDeniedDir);
                    }
                    #endregion
                    RenameNameToOriginal(aItem, isFile);
                }
                catch (TaskCanceledException)
                {
                    #region Null Operator
                    if (OnFailed != null)
                    {
                        // Raised by DeleteFile before any rename, so there is no name to restore.
                        OnFailed(aItem, DeletionErrors.Canceled);
                    }
                    #endregion
                }
                catch (Exception ex)
                {
                    DeletionErrors errorCode;                    
                    // RenameFileOrDirectory throws exceptions whose message is a DeletionErrors
                    // name, e.g. "CannotDeleteFile", which parses back to that code. Any other
                    // message falls back to the generic code.
                    if (!Enum.TryParse(ex.Message, out errorCode))
                    {
                        errorCode = isFile ? DeletionErrors.DeleteFileFailedOthers : DeletionErrors.DeleteDirectoryFailedOthers;
                    }
                    #region Null Operator
                    if (OnFailed != null)
                    {
                        OnFailed(aItem, errorCode);
                    }
                    #endregion
                    
                    RenameNameToOriginal(aItem, isFile);
                }
            }
            // Delegates compare by target and method, so this new instance removes the handler
            // added at the top. Each of the two calls from Start adds and removes its own.
            _deletionMethod.Progress -= new DeletionMethod.ProgressEventHandler(_deletionMethod_Progress);
        }

        private void _deletionMethod_Progress(long fileSize, int passes, long remainingData)
        {
            #region Null Operator
            if (OnProgress != null)
            {
                OnProgress(_currentFileName, fileSize, passes, remainingData);
            }
            #endregion
        }
        
        /// <summary>
        /// Overwrites the file through DeleteFileSystemObject. Unless canceled, it then renames the
        /// file five times, deletes it under the last name and raises OnDeleted with the original
        /// path.
        /// </summary>
        protected void DeleteFile(string path)
        {
            File.SetAttributes(path, FileAttributes.Normal);

            _currentFileName = path;


            // Securely overwriting the file
            StreamInfo info = new StreamInfo(_currentFileName);
            //// delete , overwrite and cut the file
            DeleteFileSystemObject(info);

            // Rename the file before the deletion
            if (!_cancel)
            {
                string real;
                RenameFileOrDirectory(path, true, out real);
                OwnFileSystem.DeleteFile(new FileInfo(real));
                #region Null Operator
                if (OnDeleted != null)
                {
                    OnDeleted(path);
                }
                #endregion
            }
            else
            {
                // Canceled during or before the overwrite: the file stays under its original name,
                // and DeleteItems reports Canceled.
                throw new TaskCanceledException("File");
            }
        }
        public void DeleteFileSystemObject(StreamInfo info)
        {
            // store the file length before the loop because the filestream will change it.
            long fileLength = OwnFileSystem.GetFileSize(info.FullName);

            // Create a new stream thats overwrites data in a configurable method
            using (FileStream stream = info.Open(FileMode.Open, FileAccess.ReadWrite))
            {
                // Pinning the length means OverwriteWithPasses, which takes the smaller of
                // stream.Length and the long.MaxValue passed below, covers exactly fileLength
                // bytes on each pass.
                stream.SetLength(fileLength);
                _deletionMethod.OverwriteWithPasses(stream, long.MaxValue, PseudoRNDMGenManager.Instance.GetSelectedRNDMGen());

                if (_cancel == false)
                {
                    // purge the file to zero
                    stream.Seek(0, SeekOrigin.Begin);
                    // Truncated only after every pass has run; a canceled overwrite leaves the
                    // file at its full length.
                    stream.SetLength(0);
                }
            }
        }

        /// <summary>
        /// Renames the folder five times and passes the last name to FileUtils.DeleteFile; folders
        /// are never overwritten.
        /// </summary>
        protected void DeleteDirectory(string path)
        {
            //renames the directory in a random thus secure name
            string temp;
            RenameFileOrDirectory(path,false,out temp);

            FileUtils.DeleteFile(temp);

            #region Null Operator
            if (OnDeleted != null)
            {
                OnDeleted(path);
            }
            #endregion
        }

        /// <summary>
        /// Moves the item through five names in its own folder, built from the letters 'a' to 'e'
        /// in turn. For example, notes.txt becomes twenty 'a's, then twenty 'b's, and ends as
        /// twenty 'e's. Failures are rethrown as a plain Exception whose message is a
        /// DeletionErrors name.
        /// </summary>
        protected static void RenameFileOrDirectory(string path, bool file, out string finalName)
        {
            string parentDir = file ? new FileInfo(path).Directory.FullName : new DirectoryInfo(path).Parent.FullName;
            string currName = file ? new FileInfo(path).Name : new DirectoryInfo(path).Name;
            finalName = path;

            try
            {
                for (int d = 0; d < 5; d++)
                {
                    string pattern = FileShredder.GetXedFileName((char)(97 + d), currName);

                    string newName = pattern;
                    string renamedid = parentDir + "\\" + newName;

                    //if we find another file/folder with this name we just count on until we find free file/folder name                
                    int i = 0;
                    // If the name is taken, " (1)", " (2)" and so on are appended until a free one
                    // is found.
                    while (file ? File.Exists(renamedid) : Directory.Exists(renamedid))
                    {
                        newName = pattern + " (" + ++i + ")";
                        renamedid = parentDir + "\\" + newName;
                        // After RenameCounterLimit tries, this Exception is caught below and
                        // becomes CannotDeleteFile or CannotDeleteDirectory.
                        if (i > RenameCounterLimit)
                        { throw new Exception("Rename counter limit reached"); }
                    }
                    if (file)
                    {
                        File.Move(finalName, renamedid);
                    }
                    else
                    {
                        Directory.Move(finalName, renamedid);
                    }
                    finalName = renamedid;
                }
            }
            catch (UnauthorizedAccessException)
            {
                throw new Exception(((file ? DeletionErrors.PermissionDeniedFile : DeletionErrors.PermissionDeniedDir).ToString()));
            }
            catch (IOException)
            {
                throw new Exception((file ? DeletionErrors.CannotDeleteFile : DeletionErrors.CannotDeleteDirectory).ToString());
            }
            catch (Exception)
            {
                throw new Exception((file ? DeletionErrors.CannotDeleteFile : DeletionErrors.CannotDeleteDirectory).ToString());
            }
        }

        /// <summary>
        /// Repeats x as many times as the larger of 20 and the name's length, extension dropped: a
        /// 5-character name gives 20 letters, a 32-character name gives 32.
        /// </summary>
        protected static string GetXedFileName(char x, string filename)
        {
            StringBuilder newName = new StringBuilder();
            for (int i = 0; i < Math.Max(20, filename.Length); i++)
            {
                //just a good to have to be sure that the file name is unique and we do not end up in a collision                
                newName.Append(x);
            }
            return newName.ToString();
        }

        /// <summary>
        /// Runs only when the original path no longer exists. It then looks for the all-'e' name,
        /// followed by that name with " (1)", " (2)" and so on, and moves the first one that exists
        /// back. Every error, including passing RenameCounterLimit, is logged and swallowed. If the
        /// rounds stopped before reaching 'e', no match is found and the item keeps its interim
        /// name.
        /// </summary>
        protected static void RenameNameToOriginal(string orignial, bool isFile)
        {
            int suffix = 0;
            string parentDir = isFile ? new FileInfo(orignial).Directory.FullName : new DirectoryInfo(orignial).Parent.FullName;
            string currName = "";
            string currId;
            try
            {

                if (!File.Exists(orignial) && !Directory.Exists(orignial))
                {
                    if (isFile)
                    {
                        currName = GetXedFileName('e', new FileInfo(orignial).Name);
                        currId = parentDir + "\\" + currName;
                        while (!File.Exists(currId))
                        {
                            currId = parentDir + "\\" + currName + " (" + ++suffix + ")";
                            if (suffix > RenameCounterLimit)
                            { throw new Exception("Rename counter limit reached"); }
                        }
                        if (currId != orignial)
                        {
                            File.Move(currId, orignial);
                        }
                    }
                    else
                    {
                        currName = GetXedFileName('e', new DirectoryInfo(orignial).Name);
                        currId = parentDir + "\\" + currName;
                        while (!Directory.Exists(currId))
                        {
                            currId = parentDir + "\\" + currName + " (" + ++suffix + ")";
                            if (suffix > RenameCounterLimit)
                            { throw new Exception("Rename counter limit reached"); }
                        }
                        if (currId != orignial)
                        {
                            Directory.Move(currId, orignial);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Error(LogModule.Optimzier, ex.Message);
                return;
            }
        }


        #endregion
    }
}
