using System;
using System.IO;
using System.Threading;
using Dalrotia.GameBooster.Core.Contracts;
using Microsoft.Practices.Unity;
using Microsoft.Win32;
using Xunit;

namespace Dalrotia.GameBooster.Tests
{
    [Collection("registry")]
    public class BoostedGameTests : IDisposable
    {
        private readonly string _dir = Path.Combine(Path.GetTempPath(), "gbboost-" + Guid.NewGuid().ToString("N"));

        public BoostedGameTests() => Directory.CreateDirectory(_dir);

        public void Dispose()
        {
            Registry.LocalMachine.DeleteSubKeyTree(@"Software\Dalrotia\GameBooster", false);
            try { Directory.Delete(_dir, true); } catch (IOException) { }
        }

        [Fact] // the games page follows the host's boost states: Boosted while the started game runs, Restoring on restore
        public void GamesPageShowsTheHostsBoostedAndRestoringGame()
        {
            var exe = Path.Combine(_dir, "quake.sh");
            File.WriteAllText(exe, "#!/bin/sh\nsleep 3\n");
            System.Diagnostics.Process.Start("chmod", "+x " + exe).WaitForExit();
            var game = new Game { Name = "Quake", ExecutablePath = exe, FolderPath = _dir, StartMode = Game.StartModes.Standalone };
            using (var ui = UI.Application.ModuleLoader.CreateContainer(Path.Combine(_dir, "ui.sqlite")))
            {
                ui.RegisterInstance<UI.Common.IMessageBox>(null); // WPF's message box (MessageBoxOptions) can't load here; the page shows none on this path
                var page = (UI.ViewModels.GamesViewModel)ui.Resolve<object>("GamesViewModel");
                page.OnShowView();

                // What the page's start command runs on its task (that command's error box needs WPF's Application, not
                // here). The start waits for the game's child processes through WMI, not here, once the game ends.
                System.Threading.Tasks.Task.Run(() => page.StartGameService.StartGame(game));
                Assert.True(SpinWait.SpinUntil(() => page.IsBoosted && page.IsRunning, 10000)); // the page sets one after the other

                page.RestoreCommand.Execute(game);
                Assert.True(SpinWait.SpinUntil(() => page.IsRestoring, 10000));
                Assert.False(page.IsBoosted);
            }
        }
    }
}
