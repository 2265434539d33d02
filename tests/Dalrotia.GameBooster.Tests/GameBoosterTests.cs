using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using Dalrotia.GameBooster.Core.CommonUtils;
using Dalrotia.GameBooster.Core.Contracts;
using Dalrotia.GameBooster.Core.ErrorReporter;
using Dalrotia.GameBooster.Infrastructure.Presentation;
using Dalrotia.GameBooster.UI.Common;
using Dalrotia.GameBooster.UI.ViewModels.ViewModels.Settings.Pages;
using Microsoft.Practices.Unity;
using Microsoft.Win32;
using Xunit;

namespace Dalrotia.GameBooster.Tests
{
    // The tests share Mono's registry, so they run one after another.
    [CollectionDefinition("registry", DisableParallelization = true)] public class RegistryCollection { }

    [Collection("registry")]
    public class GameBoosterTests : IDisposable
    {
        private readonly string _dir = Path.Combine(Path.GetTempPath(), "gbtests-" + Guid.NewGuid().ToString("N"));
        private readonly IUnityContainer _host;

        public GameBoosterTests()
        {
            Directory.CreateDirectory(_dir);
            _host = Core.Host.Program.CreateContainer(Path.Combine(_dir, "brain.sqlite"));
        }

        public void Dispose()
        {
            _host.Dispose();
            Registry.CurrentUser.DeleteSubKeyTree(@"Software\Valve\Steam", false);
            Registry.LocalMachine.DeleteSubKeyTree(@"Software\Dalrotia\GameBooster", false);
            try { Directory.Delete(_dir, true); } catch (IOException) { }
        }

        [Fact] // non-Steam games from userdata\<id>\config\shortcuts.vdf
        public void DetectsSteamShortcutGames()
        {
            var config = Directory.CreateDirectory(Path.Combine(_dir, "userdata", "42", "config")).FullName;
            File.WriteAllText(Path.Combine(config, "shortcuts.vdf"),
                "\0shortcuts\0\00\0\u0001AppName\0My Game\0\u0001Exe\0\"C:\\Games\\my.exe\"\0\u0001StartDir\0\"C:\\Games\\\"\0\u0001icon\0\0\b\b");
            Registry.SetValue(@"HKEY_CURRENT_USER\Software\Valve\Steam", "SteamPath", _dir);

            var games = _host.Resolve<IDetectGamesService>().DetectAllGames();

            var game = games.Games.Single(g => g.Name == "My Game");
            Assert.Equal(@"C:\Games\my.exe", game.ExecutablePath);
            Assert.Equal(@"C:\Games", game.FolderPath);
            Assert.Equal(Game.StartModes.Executable, game.StartMode);
        }

        [Fact] // a shortcuts.vdf that ends inside an entry keeps the entries before it and the detection goes on
        public void DetectionSurvivesTruncatedSteamShortcuts()
        {
            var config = Directory.CreateDirectory(Path.Combine(_dir, "userdata", "42", "config")).FullName;
            File.WriteAllText(Path.Combine(config, "shortcuts.vdf"),
                "\0shortcuts\0\00\0\u0001AppName\0My Game\0\u0001Exe\0\"C:\\Games\\my.exe\"\0\u0001StartDir\0\"C:\\Games\\\"\0\u0001icon\0\0\b\b" +
                "\u0001AppName\0Other\0\u0001Exe\0\"C:\\Ga");
            Registry.SetValue(@"HKEY_CURRENT_USER\Software\Valve\Steam", "SteamPath", _dir);

            var games = _host.Resolve<IDetectGamesService>().DetectAllGames();

            Assert.Equal(EResponse.Ok, games.Response);
            Assert.Single(games.Games, g => g.Name == "My Game");
        }

        [Fact] // a game added by its executable alone takes the executable's folder
        public void AddsGameByExecutableAlone()
        {
            var games = _host.Resolve<IGameService>();
            var exe = Path.Combine(_dir, "quake.exe");
            File.WriteAllText(exe, "");

            Assert.Equal(EResponse.Ok, games.AddGame(new Game { Name = "Quake", ExecutablePath = exe, StartMode = Game.StartModes.Standalone }).Response);
            Assert.Equal(_dir.Replace('/', '\\'), games.GetGames(false).Games.Single().FolderPath); // stored with backslashes
        }

        [Fact] // the games table in the SQLite file keeps a game and its favourite flag
        public void StoresGameWithSettings()
        {
            var games = _host.Resolve<IGameService>();
            var exe = Path.Combine(_dir, "quake.exe");
            File.WriteAllText(exe, "");
            var game = new Game { Name = "Quake", ExecutablePath = exe, FolderPath = _dir, StartMode = Game.StartModes.Standalone };
            Assert.Equal(EResponse.Ok, games.AddGame(game).Response);
            games.SetFavorite(new GameSetFavoriteArgs { Id = games.GetGames(false).Games.Single().Id, Value = true });

            var stored = games.GetGames(false, onlyFavorites: true).Games.Single();
            Assert.Equal("Quake", stored.Name);
            Assert.True(stored.IsFavorite);
            Assert.True(File.Exists(Path.Combine(_dir, "brain.sqlite")));
        }

        [Fact] // a batch with a row that breaks a constraint (an Id already taken) stores none of its rows and reports failure, as does a failed column add
        public void FailedDatabaseWritesAreReportedAsFailed()
        {
            var db = _host.Resolve<Core.Host.Database.IDatabaseService>();
            var rows = new[] { "a", "b" }.Select(name => new System.Collections.Generic.Dictionary<string, string> { { "Id", "900" }, { "ProcessName", name } }).ToList();
            Assert.False(db.BulkInsert("ProcessExclusions", rows));
            Assert.Empty(db.Select("ProcessExclusions", new System.Collections.Generic.Dictionary<string, string> { { "Id", "900" } }));
            Assert.False(db.Alter("Games", new System.Collections.Generic.Dictionary<string, string> { { "Name", "NVARCHAR" } }));
        }

        [Fact] // a Steam game without Steam installed fails to start and the boost is restored at once
        public void GameThatCannotStartIsRestored()
        {
            Registry.CurrentUser.DeleteSubKeyTree(@"Software\Valve\Steam", false);
            var state = _host.Resolve<IBoostStateService>();
            var game = new Game { Name = "TF2", ExecutablePath = "steam://rungameid/440", LauncherId = 440, StartMode = Game.StartModes.Steam };

            Assert.Equal(EResponse.Failure, _host.Resolve<IStartGameService>().StartGame(game).Response);
            Assert.True(SpinWait.SpinUntil(() => state.GetBoostState().BoostState == BoostState.PostGameRestored, 5000));
        }

        [Fact] // boost switches the power plan through Windows' powercfg (a script here) and marks the apps closed; restore puts the plan back
        public void BoostAppliesAndRestoresPowerProfile()
        {
            var log = Path.Combine(_dir, "powercfg.log");
            File.WriteAllText(Path.Combine(_dir, "powercfg"), "#!/bin/sh\necho \"$@\" >> " + log + "\necho 'Power Scheme GUID: 381b4222-f694-41f0-9685-ff5bb260df2e  (Balanced)'\n");
            System.Diagnostics.Process.Start("chmod", "+x " + Path.Combine(_dir, "powercfg")).WaitForExit();
            var path = Environment.GetEnvironmentVariable("PATH");
            Environment.SetEnvironmentVariable("PATH", _dir + ":" + path);
            try
            {
                var settings = _host.Resolve<ISettingsService>();
                settings.SetValue(new SettingsSetArgs { Section = SettingsSections.Boost, Key = BoostKeys.ImproveNetwork, Value = DefaultValue.No });
                var boost = _host.Resolve<IBoostService>();

                Assert.Equal(EResponse.Ok, boost.Boost(new Game { Name = "Quake", ExecutablePath = Path.Combine(_dir, "quake.exe") }).Response);
                Assert.True(settings.IsSettingSet(SettingsSections.BoostState, "PowerProfileApplied", "0"));
                Assert.True(settings.IsSettingSet(SettingsSections.BoostState, "BackgroundAppsClosed", "0"));

                boost.Restore(null);
                Assert.Equal(new[] { "/getactivescheme", "/setactive SCHEME_MIN", "/setactive 381b4222-f694-41f0-9685-ff5bb260df2e" }, File.ReadAllLines(log));
                Assert.False(settings.IsSettingSet(SettingsSections.BoostState, "PowerProfileApplied", "0"));
            }
            finally
            {
                Environment.SetEnvironmentVariable("PATH", path);
            }
        }

        [Fact] // a game fits a RAM disk by its size, unless the hard-coded list leaves it out (the boost itself stops at the ImDisk driver check, WMI, a Windows host part)
        public void RamDiskTakesGameBySize()
        {
            var folder = Directory.CreateDirectory(Path.Combine(_dir, "Quake")).FullName;
            File.WriteAllText(Path.Combine(folder, "quake.exe"), "exe");
            var game = new Game { Name = "Quake", ExecutablePath = Path.Combine(folder, "quake.exe"), FolderPath = folder, StartMode = Game.StartModes.Standalone, UseRamDisk = true };
            var ramDisk = _host.Resolve<IRamDiskService>();

            Assert.Equal(EResponse.Success, ramDisk.CanCreateRamDisk(new RamDiskArgs.CreateRamDiskArgs { Game = game }).Response);
            Assert.Equal(EResponse.AccessDenied, ramDisk.IsNotHardcodeExcluded(new RamDiskArgs.CreateRamDiskArgs { Game = new Game { Name = "Minecraft" } }).Response);
        }

        [Fact] // programs are started through the ProcessStarter (137), whose exit code is the new process id
        public void ProcessStarterStartsProgram()
        {
            Assert.NotEqual(-1, ProcessLauncher.RunAsDesktopUser("/bin/true", ""));
        }

        [Fact] // the TCP settings are written on each interface's key for the boost and each one's saved values put back on restore
        public void ImprovesAndRestoresPing()
        {
            const string tcp = @"SYSTEM\CurrentControlSet\Services\Tcpip\Parameters\Interfaces";
            string first = tcp + @"\{" + Guid.NewGuid() + "}", second = tcp + @"\{" + Guid.NewGuid() + "}";
            RegistryHelper.Write(Registry.LocalMachine, first, "TcpDelAckTicks", 3);
            Registry.LocalMachine.CreateSubKey(second).Dispose();
            var network = _host.Resolve<INetworkService>();
            try
            {
                network.ImprovePing();
                Assert.Equal(1, RegistryHelper.Read(Registry.LocalMachine, second, "TCPNoDelay"));
                Assert.Equal(0, RegistryHelper.Read(Registry.LocalMachine, first, "TcpDelAckTicks"));

                network.RestorePingSettings();
                Assert.Equal(3, RegistryHelper.Read(Registry.LocalMachine, first, "TcpDelAckTicks"));
                Assert.Equal(2, RegistryHelper.Read(Registry.LocalMachine, second, "TcpDelAckTicks"));
                Assert.False(_host.Resolve<ISettingsService>().IsSettingSet(SettingsSections.BoostState, "NetworkImproved", "0"));
            }
            finally
            {
                Registry.LocalMachine.DeleteSubKeyTree(first, false);
                Registry.LocalMachine.DeleteSubKeyTree(second, false);
            }
        }

        [Fact] // three reports a day, then the limit holds
        public void CrashReportDailyLimit()
        {
            var observer = new ErrorReportsObserver(3);
            GC.SuppressFinalize(observer); // its finalizer would save the count to the registry
            observer.Reset();
            foreach (var crc in new[] { "A1", "A2", "A3" })
            {
                Assert.Equal(AllowedResult.NewReport, observer.Allowed(crc));
                observer.Register(crc);
            }
            Assert.Equal(AllowedResult.LimitReached, observer.Allowed("A4"));
        }

        [Fact] // a report file is parsed, posted to the DSN's endpoint and deleted
        public void UploadsCrashReport()
        {
            var port = new Random().Next(20000, 40000);
            Registry.SetValue(GlobalDefinitions.ProductRegKey, "SentryDsn", "http://key@127.0.0.1:" + port + "/7");
            var report = Path.Combine(_dir, "crash_1a2b3c4d.txt");
            File.WriteAllText(report, "version: 1.2.3.4\nexception message: Boom\nat Foo()\nlog output:\nline\n");
            using (var listener = new HttpListener())
            {
                listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
                listener.Start();
                var received = listener.GetContextAsync().ContinueWith(t =>
                {
                    var body = new StreamReader(t.Result.Request.InputStream).ReadToEnd();
                    var path = t.Result.Request.Url.AbsolutePath;
                    t.Result.Response.OutputStream.Write(Encoding.UTF8.GetBytes("{\"id\":\"abc\"}"), 0, 12);
                    t.Result.Response.Close();
                    return path + " " + body;
                });

                new ErrorReportsProcessor().ProcessDirectory(_dir);

                Assert.StartsWith("/api/7/store/", received.Result);
                Assert.Contains("Boom", received.Result);
                Assert.Contains("1A2B3C4D", received.Result);
                Assert.False(File.Exists(report));
            }
        }

        [Fact] // the view models' analytics calls reach the Mixpanel endpoint (token and address from the registry)
        public void ClickEventReachesMixpanel()
        {
            var port = new Random().Next(20000, 40000);
            Registry.SetValue(GlobalDefinitions.ProductRegKey, "MixpanelToken", "tok");
            Registry.SetValue(GlobalDefinitions.ProductRegKey, "MixpanelUrl", "http://127.0.0.1:" + port + "/");
            using (var listener = new HttpListener())
            {
                listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
                listener.Start();
                var tracked = System.Threading.Tasks.Task.Run(() =>
                {
                    while (true)
                    {
                        var context = listener.GetContext();
                        var body = new StreamReader(context.Request.InputStream).ReadToEnd();
                        context.Response.OutputStream.Write(Encoding.UTF8.GetBytes("1"), 0, 1);
                        context.Response.Close();
                        if (context.Request.Url.AbsolutePath == "/track")
                            return Encoding.UTF8.GetString(Convert.FromBase64String(WebUtility.UrlDecode(body.Substring("data=".Length))));
                    }
                });

                Assert.Equal(EResponse.Ok, _host.Resolve<IMixpanelService>().SendClickEvent(new MixpanelSendEventArgs { Section = "start game" }).Response);

                Assert.True(tracked.Wait(20000));
                Assert.Contains("\"event\":\"Button Click\"", tracked.Result);
                Assert.Contains("start game", tracked.Result);
            }
        }

        [Fact] // jobs 7, 8: without a licence the restore page's Pro-only row keeps its free value and asks for the upgrade
        public void ProSettingRefusedWithoutLicence()
        {
            _host.Resolve<UI.ViewModels.Module>().Initialize();
            var page = (SettingsRestorePageViewModel)_host.Resolve<object>("SettingsRestorePageViewModel");
            var row = page.Items.Single(i => i.ProFeature == LicenseFeature.PredefinedApplications);
            ShowUpgradeNowMessageOrigin? origin = null;
            Messenger.Default.Register<ShowUpgradeNowMessage>(this, m => origin = m.Origin);

            row.Value = "2";

            Assert.Equal("0", row.Value);
            Assert.Equal(ShowUpgradeNowMessageOrigin.PredefinedApplications, origin);
            Assert.Equal("", _host.Resolve<ISettingsService>().GetValue(new SettingsGetArgs { Section = SettingsSections.Restore, Key = "RestoreApps", Default = "" }).Value);
        }

        [Fact] // the UI program's container builds the main window's view model (title from the texts, toolbar, start page)
        public void UiProgramBuildsMainWindow()
        {
            using (var ui = UI.Application.ModuleLoader.CreateContainer(Path.Combine(_dir, "ui.sqlite")))
            {
                var main = (UI.ViewModels.MainWindowViewModel)ui.Resolve<object>("MainWindowViewModel");

                Assert.Equal("WindowTitle", main.WindowTitleFirst);
                Assert.Equal(2, ((System.Collections.IEnumerable)main.ToolbarInfos).Cast<object>().Count());
            }
        }

        [Fact] // a game's settings page gets its services from the UI program; without a licence the RAM disk stays off
        public void GameSettingsPageGatesRamDisk()
        {
            using (var ui = UI.Application.ModuleLoader.CreateContainer(Path.Combine(_dir, "ui.sqlite")))
            {
                var page = (UI.ViewModels.GameListSettingsViewModel)ui.Resolve<object>("GameListSettingsViewModel");
                page.CurrentGame = new Game { Name = "Quake", DisplayName = "Quake", UseRamDisk = true };

                Assert.Equal("Quake", page.GameName);
                Assert.False(page.UseRamDisk);
                var floatingTest = ui.Resolve<object>("FloatingWindowTestViewModel"); // internal: its dialog service is read by name
                Assert.IsAssignableFrom<IDialogService>(floatingTest.GetType().GetProperty("DialogService").GetValue(floatingTest));
            }
        }

        [Fact] // the settings window's Exclusions page adds a running process to the ProcessExclusions table the boost reads, and removes it
        public void ExclusionsPageAddsAndRemovesProcess()
        {
            using (var ui = UI.Application.ModuleLoader.CreateContainer(Path.Combine(_dir, "ui.sqlite")))
            {
                var page = (SettingsExclusionsPageViewModel)ui.Resolve<object>("SettingsExclusionsPageViewModel");
                var own = System.Diagnostics.Process.GetCurrentProcess().ProcessName;
                page.OnShowView();
                Assert.Contains(own, page.Processes);

                page.SelectedProcess = own;
                page.AddCommand.Execute(null);

                Assert.Contains(own, ui.Resolve<IProcessExclusionService>().GetExcludedProcesses().ExcludedProcesses.Items.Select(p => p.Name));
                Assert.DoesNotContain(own, page.Processes);
                page.SelectedExcludedProcess = page.ExcludedProcesses.Single(p => p.Name == own);
                page.RemoveCommand.Execute(null);
                Assert.Contains(own, page.Processes);
                Assert.DoesNotContain(own, page.ExcludedProcesses.Select(p => p.Name));
                Assert.IsType<SettingsExclusionsPageViewModel>(((UI.ViewModels.SettingsViewModel)ui.Resolve<object>("SettingsViewModel")).ExclusionList);
            }
        }

        private class PageViewModel : ViewModel { }

        [Fact] // a view model's command runs its action only when it may
        public void ViewModelCommandRespectsCanExecute()
        {
            var runs = 0;
            var allowed = false;
            var command = new PageViewModel().GetCommand("Go", () => runs++, () => allowed);

            Assert.False(command.CanExecute(null));
            allowed = true;
            Assert.True(command.CanExecute(null));
            command.Execute(null);
            Assert.Equal(1, runs);
        }
    }
}
