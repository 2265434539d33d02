// The shredder engine behind IFileShredder (missing from the first commit), after the Optimizer's FileShredder
// (026): every file of the given paths is overwritten with the passes of the chosen method, then deleted; folders
// are removed once emptied. One run at a time, on a background task.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Dalrotia.PrivacyPal.Core.Contracts;
using TaskFactory = Dalrotia.PrivacyPal.Core.CommonUtils.TaskFactory;

namespace Dalrotia.PrivacyPal.Core.Service.FileShredder
{
    /// <summary>
    /// Runs one shredding job at a time. Start resolves the method and marks the shredder busy,
    /// then a background task expands the paths into files and passes each one through Shred, which
    /// overwrites and deletes it. After that the task removes the given folders and always ends by
    /// raising OnFinished with whatever a cancellation left undone.
    /// </summary>
    public class FileShredder : IFileShredder
    {
        /// <summary>
        /// Set by Start on the caller's thread and cleared by the background task, so the volatile
        /// read in IsBusy sees the latest value from any thread.
        /// </summary>
        private volatile bool _busy;
        /// <summary>
        /// Kept only so Cancel can reach the running method; it is never cleared, so a Cancel after
        /// a run reaches the last method used.
        /// </summary>
        private DeletionMethod _method;

        public event FileShredderStartHandler OnStart;
        public event FileShredderFileProgressHandler OnProgress;
        public event FileShredderFileSuccessHandler OnDeleted;
        public event FileShredderFileFailedHandler OnFailed;
        public event FileShredderFinishedHandler OnFinished;

        /// <summary>The method that implements the choice: this assembly's, else the Optimizer's (026: the random pass,
        /// AFSSI 5020), a new instance each time; null when neither has one.</summary>
        public static DeletionMethod MethodFor(ShredderMethods method)
        {
            // Creates one instance of every concrete subclass with a parameterless constructor and
            // keeps the first whose ShredderMethod matches, so every call instantiates all
            // candidates.
            var own = typeof(DeletionMethod).Assembly.GetTypes()
                .Where(t => t.IsSubclassOf(typeof(DeletionMethod)) && !t.IsAbstract && t.GetConstructor(Type.EmptyTypes) != null)
                .Select(t => (DeletionMethod)Activator.CreateInstance(t))
                .FirstOrDefault(m => m.ShredderMethod == method);
            if (own != null)
                return own;
            // Both enums list the methods in the same order.
            var optimizers = Optimizer.Core.Common.Library.FileShredder.Model.DeletionMethodFactory.GetSelectedDeletionMethod(
                (Optimizer.Core.Common.Library.FileShredder.Model.ShredderMethods)(int)method);
            // The factory's result is used only for its type: a fresh instance is created with
            // Activator, so each call returns its own object, as the branch above does. The int
            // cast maps enum values by position, so value 2 here becomes value 2 there.
            return optimizers == null ? null : new OptimizerDeletionMethod((Optimizer.Core.Common.Library.FileShredder.Model.DeletionMethod)Activator.CreateInstance(optimizers.GetType()));
        }

        public bool IsBusy() => _busy;

        /// <summary>
        /// Cancel only raises the method's flag: Start checks IsCanceled between files and folders,
        /// and Shred checks it after the passes of the current file.
        /// </summary>
        public void Cancel() => _method?.Cancel();

        public bool Start(ShredderMethods method, List<string> paths, bool trimSSD, bool shredSSD, bool deleteHiddenSystem)
        {
            // The method is resolved before the busy check, and the call returns false when busy,
            // when no method exists or when paths is null. True means the job was queued, not that
            // it has finished.
            var deletion = MethodFor(method);
            if (_busy || deletion == null || paths == null)
                return false;
            _busy = true;
            _method = deletion;
            // Makes sure a generator is selected before any pass asks for one, registering the
            // crypto generator as the selected one when there is none.
            if (PseudoRNDMGenManager.Instance.GetSelectedRNDMGen() == null)
                PseudoRNDMGenManager.Instance.RegisterPseudoRNDMGenerators(new RNGCryptoNumberGen(), true);
            TaskFactory.Start("FileShredder", () =>
            {
                // Collects the files and folders skipped after a cancellation; it is handed to
                // OnFinished.
                var remaining = new List<string>();
                try
                {
                    // A directory expands recursively to all its files, and any other path is
                    // taken as a file even if it does not exist, so Shred later reports it as
                    // FileNotFound.
                    var files = paths.SelectMany(p => Directory.Exists(p) ? Directory.GetFiles(p, "*", SearchOption.AllDirectories) : new[] { p }).ToList();
                    // The total counts existing files only: files of 100 and 50 bytes plus a
                    // missing path give 150.
                    OnStart?.Invoke(files.Where(File.Exists).Sum(f => new FileInfo(f).Length));
                    foreach (var file in files)
                    {
                        // After a cancellation the loop keeps walking the list, recording each
                        // file instead of shredding it.
                        if (deletion.IsCanceled) { remaining.Add(file); continue; }
                        Shred(deletion, file, deleteHiddenSystem);
                    }
                    // Folders come after all files, and only the top-level paths given are
                    // deleted, recursively. A folder that throws is reported as FolderFailed and
                    // the loop goes on.
                    foreach (var folder in paths.Where(Directory.Exists))
                    {
                        try
                        {
                            if (deletion.IsCanceled) { remaining.Add(folder); continue; }
                            OwnFileSystem.DeleteFolder(new DirectoryInfo(folder), true);
                            OnDeleted?.Invoke(folder);
                        }
                        catch (Exception)
                        {
                            OnFailed?.Invoke(folder, DeletionErrors.FolderFailed);
                        }
                    }
                }
                finally
                {
                    // Runs even when expanding the paths throws, so the shredder never stays busy.
                    // Busy is cleared before OnFinished, so a handler can start the next run.
                    _busy = false;
                    OnFinished?.Invoke(remaining);
                }
            });
            return true;
        }

        private void Shred(DeletionMethod deletion, string file, bool deleteHiddenSystem)
        {
            var info = new FileInfo(file);
            if (!info.Exists)
            {
                OnFailed?.Invoke(file, DeletionErrors.FileNotFound);
                return;
            }
            // Hidden or system files are skipped and reported unless the caller allowed them.
            if (!deleteHiddenSystem && (info.Attributes & (FileAttributes.Hidden | FileAttributes.System)) != 0)
            {
                OnFailed?.Invoke(file, DeletionErrors.FileSystemAttribute);
                return;
            }
            // The lambda captures this file's path and is attached per file, then detached in the
            // finally block, so progress events never pile up handlers across files.
            Action<long, int, long> progress = (size, pass, left) => OnProgress?.Invoke(file, size, pass, left);
            deletion.Progress += progress;
            try
            {
                // Clears read-only and other flags so the file can be opened for writing and
                // deleted.
                info.Attributes = FileAttributes.Normal;
                // FileShare.None keeps other handles out during the passes, and the stream is
                // closed before the delete.
                using (var stream = new FileStream(file, FileMode.Open, FileAccess.ReadWrite, FileShare.None))
                    deletion.OverwriteWithPasses(stream, stream.Length, PseudoRNDMGenManager.Instance.GetSelectedRNDMGen());
                // A cancellation during the passes leaves the file overwritten but not deleted; it
                // is reported as Canceled, not added to the remaining list.
                if (deletion.IsCanceled)
                {
                    OnFailed?.Invoke(file, DeletionErrors.Canceled);
                    return;
                }
                OwnFileSystem.DeleteFile(info);
                OnDeleted?.Invoke(file);
            }
            catch (UnauthorizedAccessException)
            {
                // Access denials get their own error code, and every other exception falls to
                // FileFailed.
                OnFailed?.Invoke(file, DeletionErrors.FileNotAllowed);
            }
            catch (Exception)
            {
                OnFailed?.Invoke(file, DeletionErrors.FileFailed);
            }
            finally
            {
                deletion.Progress -= progress;
            }
        }
    }

    /// <summary>One of the Optimizer's shredder methods (026) run by this shredder: its passes fill the buffer, the
    /// random ones from the Optimizer's selected generator.</summary>
    internal class OptimizerDeletionMethod : DeletionMethod
    {
        private readonly Optimizer.Core.Common.Library.FileShredder.Model.DeletionMethod _method;

        public OptimizerDeletionMethod(Optimizer.Core.Common.Library.FileShredder.Model.DeletionMethod method)
        {
            _method = method;
        }

        /// <summary>
        /// Relies on both enums listing the methods in the same order.
        /// </summary>
        public override ShredderMethods ShredderMethod => (ShredderMethods)(int)_method.ShredderMethod;
        public override int MethodPasses => _method.MethodPasses;

        /// <summary>
        /// Every read builds a new array of wrapped passes. Each wrapper ignores its second
        /// argument and runs the pass with the external manager's selected generator, registering a
        /// crypto generator first when none is selected.
        /// </summary>
        public override DeletionMethodPass[] AllPasses => _method.AllPasses.Select(pass => new DeletionMethodPass((buffer, value) =>
        {
            var generators = Optimizer.Core.Common.Library.FileShredder.Model.PseudoRandomGenerators.PseudoRNDMGenManager.Instance;
            if (generators.GetSelectedRNDMGen() == null)
                generators.RegisterPseudoRNDMGenerators(new Optimizer.Core.Common.Library.FileShredder.Model.PseudoRandomGenerators.RNGCryptoNumberGen(), true);
            pass.Execute(buffer, generators.GetSelectedRNDMGen());
        })).ToArray();
    }
}
