// Process and registry-key watching helpers of this assembly (first commit lacks them).
using System;
using System.Diagnostics;
using System.Linq;
using System.Security.Principal;
using Dalrotia.OE.WinCore.Interface;
using Microsoft.Win32;

namespace Dalrotia.OE.WinCore
{
    /// <summary>An <see cref="IProcess"/> over a System.Diagnostics.Process.</summary>
    [System.ComponentModel.Composition.Export(typeof(IProcess)), System.ComponentModel.Composition.PartCreationPolicy(System.ComponentModel.Composition.CreationPolicy.NonShared)]
    public class ProcessWrapper : IProcess
    {
        /// <summary>
        /// The wrapped process; every member forwards to it.
        /// </summary>
        private readonly Process process;

        public ProcessWrapper()
            : this(new Process())
        {
        }

        public ProcessWrapper(Process process)
        {
            this.process = process;
            // Re-raises Exited with the wrapper as sender; Process raises Exited only while
            // EnableRaisingEvents is true.
            process.Exited += (sender, args) => Exited?.Invoke(this, args);
        }

        public event EventHandler Exited;

        /// <summary>
        /// Id, ExitCode, StartTime and ExitTime throw from Process when it has not started, or, for
        /// the exit values, has not yet exited.
        /// </summary>
        public int Id => process.Id;

        public IntPtr Handle => process.Handle;

        public bool EnableRaisingEvents
        {
            get { return process.EnableRaisingEvents; }
            set { process.EnableRaisingEvents = value; }
        }

        public int ExitCode => process.ExitCode;

        public DateTime StartTime => process.StartTime;

        public DateTime ExitTime => process.ExitTime;

        public ProcessStartInfo StartInfo
        {
            get { return process.StartInfo; }
            set { process.StartInfo = value; }
        }

        public bool Start() => process.Start();

        /// <summary>Whether a process of that name runs; the processes this machine shows are those of the given user.</summary>
        public bool ProcessExistsForUser(string processName, WindowsIdentity identity)
        {
            // Matches on the name without its extension, for example "notepad" and not
            // "notepad.exe"; any process of that name gives true.
            return Process.GetProcessesByName(processName).Any();
        }
    }
}

namespace Dalrotia.OE.WinCore.Utility
{
    /// <summary>Raises KeyChanged when a registry key (or its subtree) changes; built on <see cref="RegistryValueWatcher"/>.</summary>
    public class RegistryKeyWatcher : IRegistryKeyWatcher
    {
        /// <summary>
        /// Null after Dispose, and after the parameterless constructor until Initialize runs.
        /// </summary>
        private RegistryValueWatcher watcher;
        private bool createKeyIfDeleted;
        private RegistryHive registryHive;
        private string registryKey;

        public RegistryKeyWatcher()
        {
        }

        /// <summary>
        /// The watcher is built here but not started; Start must be called before events arrive.
        /// </summary>
        public RegistryKeyWatcher(RegistryHive registryHive, string registryKey, Interface.RegistryView registryView, bool watchSubTree, bool createKeyIfDeleted)
        {
            this.registryHive = registryHive;
            this.registryKey = registryKey;
            this.createKeyIfDeleted = createKeyIfDeleted;
            watcher = new RegistryValueWatcher(registryHive, registryKey, registryView, watchSubTree);
            watcher.KeyDataChanged += OnChanged;
        }

        public event EventHandler KeyChanged;

        public event EventHandler KeyDataChanged;

        /// <summary>Watches the key's subtree in the default view and starts watching.</summary>
        public void Initialize(RegistryHive hive, string key)
        {
            // Releases any earlier watcher and its handler first, so initializing again does not
            // double the events.
            Dispose();
            registryHive = hive;
            registryKey = key;
            // createKeyIfDeleted keeps its earlier value, which is false after the parameterless
            // constructor.
            watcher = new RegistryValueWatcher(hive, key, Interface.RegistryView.Default, true);
            watcher.KeyDataChanged += OnChanged;
            Start();
        }

        public void Start()
        {
            // Recreates the key, in the default view, before watching begins, so the watcher has a
            // key to open.
            if (createKeyIfDeleted)
                new RegistryAccess { RegistryHive = registryHive }.CreateKey(registryKey, Interface.RegistryView.Default);
            watcher?.Start();
        }

        public void Stop() => watcher?.Stop();

        public void Dispose()
        {
            if (watcher == null)
                return;
            // Unhooks before disposing, so a late notification from the old watcher cannot reach
            // this object.
            watcher.KeyDataChanged -= OnChanged;
            watcher.Dispose();
            watcher = null;
        }

        private void OnChanged(object sender, EventArgs e)
        {
            // Both events fire for each change, KeyChanged first.
            KeyChanged?.Invoke(this, e);
            KeyDataChanged?.Invoke(this, e);
        }
    }
}

namespace Dalrotia.OE.WinCore.Utility
{
    /// <summary>Starts processes; "as the user" means, on this machine, as the user of this process.</summary>
    public class ProcessController : IProcessController
    {
        public Process Start(string fileName, string arguments)
        {
            // With UseShellExecute false, fileName must name an executable, not a document or a
            // link; the caller owns the returned Process.
            return Process.Start(new ProcessStartInfo(fileName, arguments) { UseShellExecute = false });
        }

        public static bool RunProcessAsUser(string fileName, string arguments)
        {
            // Only the success flag is passed back to the caller.
            ulong processId = 0;
            return ProcessUtils.RunProcessInUserSession(fileName, arguments, ref processId);
        }
    }
}
