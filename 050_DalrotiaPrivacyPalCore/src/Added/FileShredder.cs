// Added: the shredder engine behind IFileShredder (missing from the first commit), after the Optimizer's FileShredder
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
    public class FileShredder : IFileShredder
    {
        private volatile bool _busy;
        private DeletionMethod _method;

        public event FileShredderStartHandler OnStart;
        public event FileShredderFileProgressHandler OnProgress;
        public event FileShredderFileSuccessHandler OnDeleted;
        public event FileShredderFileFailedHandler OnFailed;
        public event FileShredderFinishedHandler OnFinished;

        /// <summary>The method of this assembly that implements the choice; null when none does.</summary>
        public static DeletionMethod MethodFor(ShredderMethods method)
        {
            return typeof(DeletionMethod).Assembly.GetTypes()
                .Where(t => t.IsSubclassOf(typeof(DeletionMethod)) && !t.IsAbstract && t.GetConstructor(Type.EmptyTypes) != null)
                .Select(t => (DeletionMethod)Activator.CreateInstance(t))
                .FirstOrDefault(m => m.ShredderMethod == method);
        }

        public bool IsBusy() => _busy;

        public void Cancel() => _method?.Cancel();

        public bool Start(ShredderMethods method, List<string> paths, bool trimSSD, bool shredSSD, bool deleteHiddenSystem)
        {
            var deletion = MethodFor(method);
            if (_busy || deletion == null || paths == null)
                return false;
            _busy = true;
            _method = deletion;
            if (PseudoRNDMGenManager.Instance.GetSelectedRNDMGen() == null)
                PseudoRNDMGenManager.Instance.RegisterPseudoRNDMGenerators(new RNGCryptoNumberGen(), true);
            TaskFactory.Start("FileShredder", () =>
            {
                var remaining = new List<string>();
                try
                {
                    var files = paths.SelectMany(p => Directory.Exists(p) ? Directory.GetFiles(p, "*", SearchOption.AllDirectories) : new[] { p }).ToList();
                    OnStart?.Invoke(files.Where(File.Exists).Sum(f => new FileInfo(f).Length));
                    foreach (var file in files)
                    {
                        if (deletion.IsCanceled) { remaining.Add(file); continue; }
                        Shred(deletion, file, deleteHiddenSystem);
                    }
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
            if (!deleteHiddenSystem && (info.Attributes & (FileAttributes.Hidden | FileAttributes.System)) != 0)
            {
                OnFailed?.Invoke(file, DeletionErrors.FileSystemAttribute);
                return;
            }
            Action<long, int, long> progress = (size, pass, left) => OnProgress?.Invoke(file, size, pass, left);
            deletion.Progress += progress;
            try
            {
                info.Attributes = FileAttributes.Normal;
                using (var stream = new FileStream(file, FileMode.Open, FileAccess.ReadWrite, FileShare.None))
                    deletion.OverwriteWithPasses(stream, stream.Length, PseudoRNDMGenManager.Instance.GetSelectedRNDMGen());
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
}
