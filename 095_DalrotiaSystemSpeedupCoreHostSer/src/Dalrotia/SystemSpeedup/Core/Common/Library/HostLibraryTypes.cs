// Further types the host files use and no first-commit SystemSpeedup file declares: the Speedup.dll
// coclass interfaces (declarations only: Speedup.dll is a Windows host part), the cleaner item kinds, the
// settings watcher and the file shredder engine over 117's deletion methods and the Optimizer core's (026).
extern alias optimizer;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Dalrotia.SystemSpeedup.Core.Common.Library;
using Dalrotia.SystemSpeedup.Core.Common.Library.FileShredder.Model;
using Dalrotia.SystemSpeedup.Core.Common.Library.FileShredder.Model.PseudoRandomGenerators;
using Microsoft.Win32;
using OptimizerModel = optimizer::Dalrotia.Optimizer.Core.Common.Library.FileShredder.Model;

namespace SpeedupInterface
{
    /// <summary>
    /// The members take their values from their order, bstEnabled 0 through bstRemove 3.
    /// </summary>
    public enum BootOptimizerState { bstEnabled, bstDisabled, bstDelayed, bstRemove }

    /// <summary>Coclass interface of Speedup.dll's boot optimizer.</summary>
    public interface BootOptimizer
    {
        int Analyze(IBootOptimizerAnalyzeCallback callback, int sessionId);
        int Optimize(BootOptimizerItem item, BootOptimizerState state);
        int StartDelayed(int sessionId, int kind, int async);
        int StartOptimize(string backupfile);
        int FinishOptimize();
        int Migrate(int sessionId);
    }

    /// <summary>Coclass interface of Speedup.dll's browser detection.</summary>
    public interface PrivacyBrowserInfo
    {
        int GetSupported(IPrivacyBrowserInfoGetCallback callback);
    }
}

namespace Dalrotia.SystemSpeedup.Core.Common.Library
{
    /// <summary>Raises the handler of a setting (a value under the product's registry key) when the value changes; polled.</summary>
    public class SettingsWatcher : IDisposable
    {
        /// <summary>
        /// Each entry holds the section, key, handler and last value read, and Poll compares new
        /// reads against that last value.
        /// </summary>
        private readonly List<Tuple<string, string, EventHandler<SettingChangeEventArgs>, object>> _settings = new List<Tuple<string, string, EventHandler<SettingChangeEventArgs>, object>>();
        private readonly System.Threading.Timer _timer;

        /// <summary>
        /// The timer runs Poll on a timer thread once a second, starting one second after
        /// construction.
        /// </summary>
        public SettingsWatcher() { _timer = new System.Threading.Timer(_ => Poll(), null, 1000, 1000); }

        /// <summary>
        /// Registry.GetValue returns null for a missing key and, with this default, also for a
        /// missing value. Both cases read as null, so a value that appears later counts as a
        /// change.
        /// </summary>
        private static object Read(string section, string key) => Registry.GetValue(GlobalDefinitions.RegKey + "\\" + section, key, null);

        public void AddSetting(string section, string key, EventHandler<SettingChangeEventArgs> handler, bool createSectionIfNotExists = false)
        {
            // The section is created under LocalMachine by stripping the root prefix from RegKey.
            // The key is closed at once, since it only needs to exist.
            if (createSectionIfNotExists)
                Registry.LocalMachine.CreateSubKey(GlobalDefinitions.RegKey.Replace("HKEY_LOCAL_MACHINE\\", "") + "\\" + section)?.Close();
            // The current value is captured at registration, so only later changes fire the
            // handler.
            lock (_settings) _settings.Add(Tuple.Create(section, key, handler, Read(section, key)));
        }

        private void Poll()
        {
            lock (_settings)
                for (var i = 0; i < _settings.Count; i++)
                {
                    var s = _settings[i];
                    var value = Read(s.Item1, s.Item2);
                    // Equals compares boxed values by value, so an unchanged number or string is
                    // not reported.
                    if (Equals(value, s.Item4)) continue;
                    // The stored value is replaced before the handler runs, so each change is
                    // reported once.
                    _settings[i] = Tuple.Create(s.Item1, s.Item2, s.Item3, value);
                    // Handlers run on the timer thread while the list lock is held. A handler may
                    // still call AddSetting, because the lock is re-entrant on the same thread.
                    s.Item3(this, new SettingChangeEventArgs());
                }
        }

        /// <summary>
        /// Timer.Dispose does not wait for a callback that is already running, so a poll in
        /// progress can still finish.
        /// </summary>
        public void Dispose() { _timer.Dispose(); lock (_settings) _settings.Clear(); }
    }
}

namespace Dalrotia.SystemSpeedup.Core.Common.Library.FileShredder.Model
{
    public delegate void FileShredderStartHandler(long totalFileSizes);
    /// <summary>
    /// Returning true cancels the run. The promille value runs from 0 to 1000.
    /// </summary>
    public delegate bool FileShredderProgressHandler(string fileName, double promille);
    public delegate void FileShredderFileProgressHandler(string fileName, long fileSize, int passes, long remainingData);
    public delegate void FileShredderDeletedHandler(string path);
    public delegate void FileShredderFailedHandler(string path, DeletionErrors reason);
    public delegate void FileShredderFinishedHandler(List<string> remainingPaths);

    public interface IFileShredder
    {
        event FileShredderStartHandler OnStart;
        event FileShredderProgressHandler OnProgress;
        event FileShredderFileProgressHandler OnFileProgress;
        event FileShredderDeletedHandler OnDeleted;
        event FileShredderFailedHandler OnFailed;
        event FileShredderFinishedHandler OnFinished;
        bool IsBusy();
        void Cancel();
        bool Start(ShredderMethods method, List<string> paths, bool trimSSD, bool shredSSD, bool deleteHiddenSystem, uint sessionId);
    }

    /// <summary>
    /// Overwrites every file of the given paths with the passes of the chosen method, then deletes it; folders are
    /// removed once emptied. One run at a time, on a background task; a true from OnProgress stops the run.
    /// OnFileProgress hands on the deletion method's report of each write: the file's size, the zero-based pass
    /// and the data left in that pass.
    /// </summary>
    public class FileShredder : IFileShredder
    {
        /// <summary>
        /// Marked volatile because the background task clears it while other threads read IsBusy.
        /// </summary>
        private volatile bool _busy;
        /// <summary>
        /// Holds the method of the current or last run, and Cancel reaches it through this field.
        /// </summary>
        private DeletionMethod _method;

        public event FileShredderStartHandler OnStart;
        public event FileShredderProgressHandler OnProgress;
        public event FileShredderFileProgressHandler OnFileProgress;
        public event FileShredderDeletedHandler OnDeleted;
        public event FileShredderFailedHandler OnFailed;
        public event FileShredderFinishedHandler OnFinished;

        /// <summary>The method that implements the choice: 117's, else the Optimizer core's (026: Gutmann, Schneier, VSITR,
        /// AFSSI 5020, NAVSO RLL/MFM), a new instance each time (both enums list the methods in the same order).</summary>
        public static DeletionMethod MethodFor(ShredderMethods method) =>
            typeof(DeletionMethod).Assembly.GetTypes()
                .Where(t => t.IsSubclassOf(typeof(DeletionMethod)) && !t.IsAbstract && t.GetConstructor(Type.EmptyTypes) != null)
                .Select(t => (DeletionMethod)Activator.CreateInstance(t))
                .FirstOrDefault(m => m.ShredderMethod == method)
            ?? OptimizerModel.DeletionMethodFactory.Methods.Where(m => (int)m.ShredderMethod == (int)method)
                .Select(m => new OptimizerDeletionMethod((OptimizerModel.DeletionMethod)Activator.CreateInstance(m.GetType()))).FirstOrDefault();

        public bool IsBusy() => _busy;

        /// <summary>
        /// Cancel does nothing before the first run. Cancelling a finished run has no effect on
        /// later runs, because Start always takes a new instance.
        /// </summary>
        public void Cancel() => _method?.Cancel();

        public bool Start(ShredderMethods method, List<string> paths, bool trimSSD, bool shredSSD, bool deleteHiddenSystem, uint sessionId)
        {
            // The method is resolved before the busy check. An unknown method, a busy shredder or
            // null paths all return false without changing any state.
            var deletion = MethodFor(method);
            if (_busy || deletion == null || paths == null)
                return false;
            _busy = true;
            _method = deletion;
            // A random generator is registered only when none is selected, so a generator chosen
            // earlier stays in use.
            if (PseudoRNDMGenManager.Instance.GetSelectedRNDMGen() == null)
                PseudoRNDMGenManager.Instance.RegisterPseudoRNDMGenerators(new RNGCryptoNumberGen(), true);
            // The work runs on a background task, and Start returns true once that task has been
            // handed off.
            TaskFactory.Start("FileShredder", () =>
            {
                var remaining = new List<string>();
                try
                {
                    // Folders are expanded to every file beneath them. Other paths are taken as
                    // files whether or not they exist, so a missing path reaches Shred and is
                    // reported as FileNotFound.
                    var files = paths.SelectMany(p => Directory.Exists(p) ? Directory.GetFiles(p, "*", SearchOption.AllDirectories) : new[] { p }).ToList();
                    // The total counts only files that exist at this moment; for example, two
                    // files of 300 and 700 bytes give 1000.
                    var total = files.Where(File.Exists).Sum(f => new FileInfo(f).Length);
                    OnStart?.Invoke(total);
                    long done = 0;
                    string current = null;
                    // The handler reads current at call time, so each pass report names the file
                    // being written. It is attached to this run's new method instance, so handlers
                    // do not pile up across runs.
                    deletion.Progress += (size, pass, rest) => OnFileProgress?.Invoke(current, size, pass, rest);
                    foreach (var file in files)
                    {
                        current = file;
                        // After a cancel, the remaining files are listed instead of shredded and
                        // handed to OnFinished.
                        if (deletion.IsCanceled) { remaining.Add(file); continue; }
                        // The size is read before shredding because the file is gone afterwards.
                        // Failed files still count toward done, so progress can reach 1000.
                        var size = File.Exists(file) ? new FileInfo(file).Length : 0;
                        Shred(deletion, file, deleteHiddenSystem);
                        done += size;
                        // With the 300 and 700 byte files above, the reports are 300 and then
                        // 1000. A zero total reports 1000 for every file.
                        if (OnProgress?.Invoke(file, total == 0 ? 1000 : 1000.0 * done / total) == true)
                            deletion.Cancel();
                    }
                    // Only folders named in paths are removed, recursively, and only after their
                    // files. Once a cancel has happened, each such folder is listed as remaining
                    // instead.
                    foreach (var folder in paths.Where(Directory.Exists))
                    {
                        if (deletion.IsCanceled) { remaining.Add(folder); continue; }
                        try { OwnFileSystem.DeleteFolder(new DirectoryInfo(folder), true); OnDeleted?.Invoke(folder); }
                        catch (Exception) { OnFailed?.Invoke(folder, DeletionErrors.FolderFailed); }
                    }
                }
                finally
                {
                    // The busy flag is cleared before OnFinished, even after an exception, so a
                    // handler can start the next run.
                    _busy = false;
                    OnFinished?.Invoke(remaining);
                }
            });
            return true;
        }

        private void Shred(DeletionMethod deletion, string file, bool deleteHiddenSystem)
        {
            var info = new FileInfo(file);
            // A path that no longer exists is reported as FileNotFound and skipped.
            if (!info.Exists) { OnFailed?.Invoke(file, DeletionErrors.FileNotFound); return; }
            // Hidden or system files are skipped unless deleteHiddenSystem is set.
            if (!deleteHiddenSystem && (info.Attributes & (FileAttributes.Hidden | FileAttributes.System)) != 0)
            {
                OnFailed?.Invoke(file, DeletionErrors.FileSystemAttribute);
                return;
            }
            try
            {
                // Resetting the attributes to Normal clears read-only, so the file can be opened
                // for writing.
                info.Attributes = FileAttributes.Normal;
                // FileShare.None stops other handles from opening the file during the passes, and
                // the stream is closed before the delete.
                using (var stream = new FileStream(file, FileMode.Open, FileAccess.ReadWrite, FileShare.None))
                    deletion.OverwriteWithPasses(stream, stream.Length, PseudoRNDMGenManager.Instance.GetSelectedRNDMGen());
                // A cancel during the passes leaves the file in place, partly overwritten, and
                // reports it as Canceled.
                if (deletion.IsCanceled) { OnFailed?.Invoke(file, DeletionErrors.Canceled); return; }
                OwnFileSystem.DeleteFile(info);
                OnDeleted?.Invoke(file);
            }
            catch (UnauthorizedAccessException) { OnFailed?.Invoke(file, DeletionErrors.FileNotAllowed); }
            catch (Exception) { OnFailed?.Invoke(file, DeletionErrors.FileFailed); }
        }
    }

    /// <summary>One of the Optimizer core's deletion methods (026), its passes drawing from that core's random generator.</summary>
    internal class OptimizerDeletionMethod : DeletionMethod
    {
        private readonly OptimizerModel.DeletionMethod _method;

        public OptimizerDeletionMethod(OptimizerModel.DeletionMethod method)
        {
            _method = method;
        }

        public override ShredderMethods ShredderMethod => (ShredderMethods)(int)_method.ShredderMethod;
        public override int MethodPasses => _method.MethodPasses;

        /// <summary>
        /// Each pass of the wrapped method becomes a pass here that ignores the generator passed in
        /// and uses the Optimizer core's selected generator, registering one first if none is
        /// selected. A new array of wrappers is built on every read.
        /// </summary>
        public override DeletionMethodPass[] AllPasses => _method.AllPasses.Select(pass => new DeletionMethodPass((buffer, value) =>
        {
            var generators = OptimizerModel.PseudoRandomGenerators.PseudoRNDMGenManager.Instance;
            if (generators.GetSelectedRNDMGen() == null)
                generators.RegisterPseudoRNDMGenerators(new OptimizerModel.PseudoRandomGenerators.RNGCryptoNumberGen(), true);
            pass.Execute(buffer, generators.GetSelectedRNDMGen());
        })).ToArray();
    }
}
