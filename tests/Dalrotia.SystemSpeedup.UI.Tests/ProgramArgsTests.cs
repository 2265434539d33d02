using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Windows.Threading;
using Dalrotia.SystemSpeedup.Core.Common.Library;
using Dalrotia.SystemSpeedup.UI.ViewModels;
using Microsoft.Practices.Unity;
using Xunit;

namespace Dalrotia.SystemSpeedup.UI.Tests
{
    // The launcher (100 QuaneTo.exe) run as its own process. It starts the UI exe that sits beside the core library, so
    // the exe and that library are copied to a temp folder with a script standing for the UI. A running UI or tray keeps
    // its ui.ssn / tray.ssn undeletable; Linux deletes open files, so the test makes the file immutable (chattr, as root).
    // The popup's (094) and the service profiler's (079) argv parsing sit in WPF App and dialog-manager classes, which
    // Mono cannot load (no PresentationFramework): not tested.
    public class ProgramArgsTests
    {
        private static readonly string Bin = AppDomain.CurrentDomain.BaseDirectory;

        private static string Launcher()
        {
            var dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "quaneto" + Guid.NewGuid().ToString("N"))).FullName;
            foreach (var f in new[] { "QuaneTo.exe", "Dalrotia.SystemSpeedup.Core.dll" })
                File.Copy(Path.Combine(Bin, f), Path.Combine(dir, f));
            var ui = Path.Combine(dir, "Dalrotia.SystemSpeedup.UI.Application.exe");
            File.WriteAllText(ui, "#!/bin/sh\necho \"$@\" > \"$0.args\"\n");
            Run("chmod", "+x " + ui);
            return dir;
        }

        private static void Run(string file, string args, string monoPath = null)
        {
            var psi = new ProcessStartInfo(file, args) { UseShellExecute = false };
            if (monoPath != null) psi.EnvironmentVariables["MONO_PATH"] = monoPath;
            using (var p = Process.Start(psi))
            {
                Assert.True(p.WaitForExit(60000));
                Assert.Equal(0, p.ExitCode);
            }
        }

        private static void Launch(string dir) => Run("mono", Path.Combine(dir, "QuaneTo.exe") + " -FileSearch", Bin);

        [Fact]
        public void StartsTheUiWithItsArgumentsWhenNoneRuns()
        {
            var dir = Launcher();
            try
            {
                Launch(dir);
                var args = Path.Combine(dir, "Dalrotia.SystemSpeedup.UI.Application.exe.args");
                for (int i = 0; i < 300 && !File.Exists(args); i++) Thread.Sleep(100);
                Thread.Sleep(200);
                // The launcher passes its arguments on as given.
                Assert.Equal("-FileSearch", File.ReadAllText(args).Trim());
            }
            finally { Directory.Delete(dir, true); }
        }

        // The running UI (077) watches ui.inf as its start does (MainWindowViewModel.WatchStartFile) and shows the page
        // QuaneTo writes there.
        [Fact]
        public void HandsItsCommandLineToTheRunningUiOrElseTheTray()
        {
            var dir = Launcher();
            var session = Directory.CreateDirectory(UserModeHelper.FullSessionDir).FullName;
            Func<string, string> at = name => Path.Combine(session, name);
            var c = new UnityContainer();
            c.RegisterInstance(Dispatcher.CurrentDispatcher);
            c.RegisterInstance<object>("FileSearch", new FileSearch());
            var main = c.Resolve<MainWindowViewModel>();
            var activated = 0;
            var watcher = main.WatchStartFile(() => activated++);
            try
            {
                foreach (var running in new[] { "ui", "tray" })
                {
                    File.WriteAllText(at(running + ".ssn"), "");
                    Run("chattr", "+i " + at(running + ".ssn"));
                    Launch(dir);
                    Assert.Equal("-FileSearch", File.ReadAllText(at(running + ".inf")));
                }
                for (int i = 0; i < 200 && activated == 0; i++)
                {
                    var frame = new DispatcherFrame();
                    Dispatcher.CurrentDispatcher.BeginInvoke(DispatcherPriority.Background, (Action)(() => frame.Continue = false));
                    Dispatcher.PushFrame(frame);
                    Thread.Sleep(50);
                }
                Assert.IsType<FileSearch>(main.ActivePage);
                Assert.False(File.Exists(Path.Combine(dir, "Dalrotia.SystemSpeedup.UI.Application.exe.args")));
            }
            finally
            {
                watcher.Stop();
                foreach (var name in new[] { "ui", "tray" })
                {
                    if (File.Exists(at(name + ".ssn"))) Run("chattr", "-i " + at(name + ".ssn"));
                    File.Delete(at(name + ".ssn"));
                    File.Delete(at(name + ".inf"));
                }
                Directory.Delete(dir, true);
            }
        }

        private class FileSearch { }
    }
}
