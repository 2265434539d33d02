// The boost options that 013 declares and nothing implements (IPowerProfileService, IBackgroundApplicationService,
// IShutdownBlockService), written from their contracts, the Boost settings and the BoostState flags in Defaults.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using Dalrotia.GameBooster.Core.CommonUtils;
using Dalrotia.GameBooster.Core.Contracts;
using Dalrotia.GameBooster.Core.Host.Database;
using Microsoft.Practices.Unity;

namespace Dalrotia.GameBooster.Core.Host.Services
{
    /// <summary>Switches Windows to the high-performance power plan (powercfg) and back to the plan that was active.</summary>
    public class PowerProfileService : IPowerProfileService
    {
        /// <summary>
        /// Static, so every instance shares one state object. IsActivated and ErrorOccured are set
        /// in this class but never reset by it.
        /// </summary>
        private static readonly BoostableState _state = new BoostableState("PowerProfileBoosting", "PowerProfileBoostFinished", "PowerProfileRestoring", "PowerProfileRestoreFinished", "SettingsPowerProfile");

        [Dependency]
        public ISettingsService SettingsService { get; set; }

        public BoostableState GetBoostable() => _state;

        /// <summary>
        /// Refuses when PowerProfileApplied is already recorded, so a second boost cannot overwrite
        /// the saved scheme with the boosted one. Otherwise it reads the active scheme, switches to
        /// SCHEME_MIN, and only after that stores the previous GUID and the applied flag.
        /// </summary>
        public DefaultResponse ApplyCustomPowerProfile()
        {
            if (SettingsService.IsSettingSet(SettingsSections.BoostState, "PowerProfileApplied", Defaults.PowerProfileApplied))
                return new DefaultResponse { Response = EResponse.Error };
            _state.IsActivated = true;
            _state.CurrentState = BoostableState.State.Boosting;
            // "Power Scheme GUID: <guid>  (<name>)"
            var active = PowerCfg("/getactivescheme");
            // Takes the first space-separated word that parses as a GUID. The parenthesised name
            // does not parse, so only the scheme id is kept.
            var guid = active?.Split(' ').FirstOrDefault(w => Guid.TryParse(w, out _));
            // If either step fails, nothing is written to settings, so RestorePowerProfile finds
            // the flag unset and returns Error.
            if (guid == null || PowerCfg("/setactive SCHEME_MIN") == null)
                return Failed();
            SettingsService.SetValue(new SettingsSetArgs { Section = SettingsSections.BoostState, Key = "PowerScheme", Value = guid });
            SettingsService.SetValue(new SettingsSetArgs { Section = SettingsSections.BoostState, Key = "PowerProfileApplied", Value = DefaultValue.Yes });
            _state.CurrentState = BoostableState.State.BoostFinished;
            return new DefaultResponse { Response = EResponse.Ok };
        }

        /// <summary>
        /// Runs only when ApplyCustomPowerProfile has stored the flag. The saved GUID goes back to
        /// powercfg, and the flag is cleared only on success, so after a failure a later restore
        /// tries again.
        /// </summary>
        public DefaultResponse RestorePowerProfile()
        {
            if (!SettingsService.IsSettingSet(SettingsSections.BoostState, "PowerProfileApplied", Defaults.PowerProfileApplied))
                return new DefaultResponse { Response = EResponse.Error };
            _state.CurrentState = BoostableState.State.Restoring;
            var guid = SettingsService.GetValue(new SettingsGetArgs { Section = SettingsSections.BoostState, Key = "PowerScheme", Default = "" }).Value;
            if (PowerCfg("/setactive " + guid) == null)
                return Failed();
            SettingsService.SetValue(new SettingsSetArgs { Section = SettingsSections.BoostState, Key = "PowerProfileApplied", Value = DefaultValue.No });
            _state.CurrentState = BoostableState.State.RestoreFinished;
            return new DefaultResponse { Response = EResponse.Ok };
        }

        private static DefaultResponse Failed()
        {
            // Marks the shared state as errored; CurrentState stays at Boosting or Restoring.
            _state.ErrorOccured = true;
            return new DefaultResponse { Response = EResponse.Error };
        }

        /// <summary>Runs Windows' power configuration tool; its output, or null when it is missing or fails.</summary>
        private static string PowerCfg(string arguments)
        {
            try
            {
                using (var p = Process.Start(new ProcessStartInfo("powercfg", arguments) { UseShellExecute = false, RedirectStandardOutput = true, CreateNoWindow = true }))
                {
                    // Output is read to the end before WaitForExit, so a full output pipe cannot
                    // stall the child while this method waits. A nonzero exit code counts as
                    // failure, the same as a failed start.
                    var output = p.StandardOutput.ReadToEnd();
                    p.WaitForExit();
                    return p.ExitCode == 0 ? output : null;
                }
            }
            catch (Exception e)
            {
                Log.Error(LogModule.PowerModes, "powercfg " + arguments + ": " + e.Message);
                return null;
            }
        }
    }

    /// <summary>
    /// Closes the user's windowed applications (not Windows' own programs, this program, the game or an excluded process) and starts them again on restore.
    /// </summary>
    public class BackgroundApplicationService : IBackgroundApplicationService
    {
        private static readonly BoostableState _state = new BoostableState("AppsBoosting", "AppsBoostFinished", "AppsRestoring", "AppsRestoreFinished", "SettingsBackgroundApps");
        /// <summary>
        /// Kept per instance, and RestoreApps restarts only what this list holds, so closing and
        /// restoring must go through the same instance.
        /// </summary>
        private readonly List<ProcessInfo> _closed = new List<ProcessInfo>();

        [Dependency]
        public ISettingsService SettingsService { get; set; }

        [Dependency]
        public IDatabaseService DatabaseService { get; set; }

        public event ProgressChangedEventHandler ProgressChanged;

        public BoostableState GetBoostable() => _state;

        /// <summary>The process names in the ProcessExclusions table.</summary>
        private ExcludedProcesses GetExcludedProcesses()
        {
            var excluded = new ExcludedProcesses();
            // Reads every row, since the empty dictionary filters nothing. A row whose Id does not
            // parse as a long makes long.Parse throw out of the method.
            foreach (var record in DatabaseService.Select("ProcessExclusions", new Dictionary<string, string>()))
                excluded.Add(new ProcessInfo { Id = long.Parse(record["Id"]), Name = record["ProcessName"], CommandLine = record["CommandLine"] });
            return excluded;
        }

        /// <summary>
        /// Collects candidates first, then closes them one by one and reports progress for each.
        /// The BackgroundAppsClosed flag and an Ok response follow even when some apps could not be
        /// closed.
        /// </summary>
        public DefaultResponse CloseBackgroundApps(Game game)
        {
            _state.IsActivated = true;
            _state.CurrentState = BoostableState.State.Boosting;
            var excluded = GetExcludedProcesses();
            var own = Process.GetCurrentProcess().Id;
            // A null game or a null path leaves the name empty.
            var gameName = Path.GetFileNameWithoutExtension(game?.ExecutablePath ?? "");
            // If this path is empty, the folder test below is skipped and every remaining windowed
            // process becomes a candidate.
            var windows = Environment.GetFolderPath(Environment.SpecialFolder.Windows);
            var apps = new List<KeyValuePair<Process, ProcessInfo>>();
            foreach (var p in Process.GetProcesses())
            {
                try
                {
                    // The user's windowed applications; Windows' own programs stay.
                    if (p.Id == own || p.MainWindowHandle == IntPtr.Zero || excluded.Contains(p.ProcessName)
                        || string.Equals(p.ProcessName, gameName, StringComparison.OrdinalIgnoreCase))
                        continue;
                    // MainModule throws for processes this one cannot open; the empty catch drops
                    // those, so they are never closed.
                    var file = p.MainModule.FileName;
                    // The full executable path is kept as the CommandLine later used to start the
                    // app again.
                    if (windows.Length == 0 || !file.StartsWith(windows, StringComparison.OrdinalIgnoreCase))
                        apps.Add(new KeyValuePair<Process, ProcessInfo>(p, new ProcessInfo { Id = p.Id, Name = p.ProcessName, CommandLine = file }));
                }
                catch (Exception) // exited meanwhile, or not ours to open
                {
                }
            }
            // Indexed so progress can be computed: with 4 apps the events carry 25, 50, 75 and
            // 100, each naming the app.
            for (int i = 0; i < apps.Count; i++)
            {
                var p = apps[i].Key;
                try
                {
                    // Asks the main window to close first. The process is killed if no window
                    // accepts the close message, or if it is still running after five seconds.
                    if (!p.CloseMainWindow() || !p.WaitForExit(5000))
                        p.Kill();
                    // Only apps closed or killed without an exception are recorded for restoring.
                    _closed.Add(apps[i].Value);
                }
                catch (Exception e)
                {
                    Log.Error(LogModule.DalrotiaGameBooster, "Could not close " + apps[i].Value.Name + ": " + e.Message);
                }
                ProgressChanged?.Invoke(this, new ProgressChangedEventArgs((i + 1) * 100 / apps.Count, apps[i].Value.Name));
            }
            SettingsService.SetValue(new SettingsSetArgs { Section = SettingsSections.BoostState, Key = "BackgroundAppsClosed", Value = DefaultValue.Yes });
            _state.CurrentState = BoostableState.State.BoostFinished;
            return new DefaultResponse { Response = EResponse.Ok };
        }

        public DefaultResponse RestoreApps()
        {
            _state.CurrentState = BoostableState.State.Restoring;
            // Restarts only recorded apps whose process name no longer runs, so an app the user
            // reopened is not started twice.
            foreach (var app in _closed.Where(a => Process.GetProcessesByName(a.Name).Length == 0))
            {
                try
                {
                    // Starts from the saved executable path alone, without the original arguments;
                    // failures are logged and skipped.
                    Process.Start(app.CommandLine);
                }
                catch (Exception e)
                {
                    Log.Error(LogModule.DalrotiaGameBooster, "Could not restart " + app.CommandLine + ": " + e.Message);
                }
            }
            // Cleared even after failures, so a second restore starts nothing.
            _closed.Clear();
            SettingsService.SetValue(new SettingsSetArgs { Section = SettingsSections.BoostState, Key = "BackgroundAppsClosed", Value = DefaultValue.No });
            _state.CurrentState = BoostableState.State.RestoreFinished;
            return new DefaultResponse { Response = EResponse.Ok };
        }
    }

    /// <summary>Holds a reason on a window that Windows shows when the user shuts down while a game is boosted.</summary>
    public class ShutdownBlockService : IShutdownBlockService
    {
        /// <summary>
        /// Window the block reason is held on. Zero means no block, which IsShutdownBlocked and
        /// RemoveShutdownBlock check.
        /// </summary>
        private IntPtr _hWnd = IntPtr.Zero;

        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        private static extern bool ShutdownBlockReasonCreate(IntPtr hWnd, string reason);

        [DllImport("user32.dll")]
        private static extern bool ShutdownBlockReasonDestroy(IntPtr hWnd);

        public DefaultResponse CreateShutdownBlock(ShutdownBlockArgs args)
        {
            try
            {
                // The handle is stored only when Windows accepts the reason, so a failed create
                // leaves IsShutdownBlocked false. A second successful create replaces the stored
                // handle.
                if (!ShutdownBlockReasonCreate(args.HWnd, args.Message))
                    return new DefaultResponse { Response = EResponse.Error };
                _hWnd = args.HWnd;
                return new DefaultResponse { Response = EResponse.Ok };
            }
            catch (Exception e) // no user32 (not Windows)
            {
                Log.Error(LogModule.DalrotiaGameBooster, "CreateShutdownBlock: " + e.Message);
                return new DefaultResponse { Response = EResponse.Error };
            }
        }

        public DefaultResponse RemoveShutdownBlock()
        {
            // Returns Error when no block is held, a result Restore ignores.
            if (!IsShutdownBlocked())
                return new DefaultResponse { Response = EResponse.Error };
            // The destroy call's own result is not checked; the handle is cleared regardless.
            ShutdownBlockReasonDestroy(_hWnd);
            _hWnd = IntPtr.Zero;
            return new DefaultResponse { Response = EResponse.Ok };
        }

        public bool IsShutdownBlocked() => _hWnd != IntPtr.Zero;
    }
}
