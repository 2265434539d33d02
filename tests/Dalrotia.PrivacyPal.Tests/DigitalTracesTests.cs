using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data.SQLite;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using Dalrotia.Optimizer.Infrastructure.Database;
using Dalrotia.Optimizer.Infrastructure.Database.SQLite;
using Dalrotia.PrivacyPal.Core.CommonUtils;
using Dalrotia.PrivacyPal.Core.Contracts;
using Dalrotia.PrivacyPal.Core.DigitalTraces;
using Dalrotia.PrivacyPal.Infrastructure.Communication.Pipes;
using Dalrotia.PrivacyPal.UI.Common;
using Dalrotia.PrivacyPal.UI.ViewModels;
using Microsoft.Practices.Prism.Modularity;
using Microsoft.Practices.Unity;
using Xunit;

namespace Dalrotia.PrivacyPal.Tests
{
    // The digital-traces tool's container as its Program builds it (InitializeServices: database module, backends,
    // the 15 commands), the database in a temp folder; a throwaway session whose %appdata% is a temp folder.
    public class DigitalTracesTests : IDisposable
    {
        private readonly string _dir = Path.Combine(Path.GetTempPath(), "pp-traces-" + Guid.NewGuid().ToString("N"));
        private readonly int _session = new Random().Next(100000, 900000);
        private readonly UnityContainer _container = new UnityContainer();

        public DigitalTracesTests()
        {
            Directory.CreateDirectory(_dir);
            File.WriteAllText(SessionFile, "appdata=" + Path.Combine(_dir, "Roaming") + "\n");
            var db = _container.Resolve<Core.Database.Module>();
            db.DatabaseName = Path.Combine(_dir, "ghost.sqlite");
            db.Initialize();
            _container.RegisterInstance<IModule>(typeof(Core.Database.Module).FullName, db);
            _container.Resolve<Core.Host.Module>().Initialize();
            typeof(IDigitalTracesCommand).Assembly.GetType("Dalrotia.PrivacyPal.Core.DigitalTraces.Program")
                .GetMethod("InitializeServices", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, new object[] { _container });
        }

        private string SessionFile => Path.Combine(UserModeHelper.FullSessionDir, _session + ".usp");

        public void Dispose()
        {
            File.Delete(SessionFile);
            _container.Dispose();
            SQLiteConnection.ClearAllPools();
            try { Directory.Delete(_dir, true); } catch (IOException) { }
        }

        private static long Count(string db, string table)
        {
            using (var con = new SQLiteConnection("Data Source=" + db))
            {
                con.Open();
                return (long)new SQLiteCommand("SELECT COUNT(*) FROM " + table, con).ExecuteScalar();
            }
        }

        // The pipe between the UI's proxies (046) and this host, in-process: each request goes to the host's service as
        // HostPipeServiceBase.MessageReceived hands it on (method by name on the contract's interfaces), through the pipe's JSON.
        private sealed class Pipe : IClientCommunicationService
        {
            public IUnityContainer Host;
            public readonly ConcurrentQueue<EResponse> Answers = new ConcurrentQueue<EResponse>();
            public DefaultResponse Connect(string hostServicePipeName) => new DefaultResponse { Response = EResponse.Success };
            public DefaultResponse Disconnect() => new DefaultResponse { Response = EResponse.Success };
            public bool IsConnected() => true;
            public T SendRequest<T>(Type type, MethodBase method, DefaultArgs arguments) where T : DefaultResponse, new()
            {
                arguments.Method = method.Name;
                var target = type.GetInterfaces().Select(i => i.GetMethod(method.Name)).FirstOrDefault(m => m != null) ?? type.GetMethod(method.Name);
                var answer = (DefaultResponse)target.Invoke(Host.Resolve(type), new object[] { arguments.CreateXml().Wrap().Message });
                Answers.Enqueue(answer.Response);
                return answer.CreateXml().CreateResponse<T>();
            }
        }

        // After a scan that found 3 Application usage traces, the scanning page asks the summary through its
        // proxy while the host is still counting (its database connection held, the lock its own queries take); the proxy
        // waits out the host's Busy answers and hands on the count.
        [Fact]
        public void TracesSummaryAskedWhileTheHostCountsGivesTheCount()
        {
            var recent = Directory.CreateDirectory(Path.Combine(_dir, "Roaming", "Microsoft", "Windows", "Recent")).FullName;
            foreach (var name in new[] { "a.txt", "b.txt", "c.txt" })
                File.WriteAllText(Path.Combine(recent, name), name);
            _container.Resolve<IDigitalTracesCommand>("explorerhistoryscanner").Execute(_session);

            var pipe = new Pipe { Host = _container };
            using (var ui = new UnityContainer())
            {
                ui.Resolve<Core.Client.Module>().Initialize();
                ui.RegisterInstance<IClientCommunicationService>(pipe);
                var items = ui.Resolve<ICleanerItemsServiceClient>();
                var summaries = new BlockingCollection<CleanerItemsSummaryResponse>();
                items.OnItemsSummary += (sender, summary) => summaries.Add(summary);

                lock (((DatabaseBackendSQLite)_container.Resolve<IDatabaseBackend>()).Connection)
                {
                    Assert.Equal(EResponse.Success, items.QueryItemsSummary(new CleanerGetResultItemsArgs { Cleaner = MasterScannerScanner.ApplicationUsage }).Response);
                    Assert.True(SpinWait.SpinUntil(() => pipe.Answers.Contains(EResponse.Busy), 30000));
                }
                Assert.True(summaries.TryTake(out var got, 30000));
                Assert.Equal(3, got.ItemsCount);
            }
        }

        // Skype chat logs: the scanner lists each non-empty chat table of a profile's main.db, the host shows the rows,
        // the cleaner empties those tables and leaves the others.
        [Fact]
        public void SkypeChatLogsAreScannedShownAndCleaned()
        {
            var profile = Path.Combine(_dir, "Roaming", "Skype", "someone");
            Directory.CreateDirectory(profile);
            var mainDb = Path.Combine(profile, "main.db");
            using (var con = new SQLiteConnection("Data Source=" + mainDb))
            {
                con.Open();
                new SQLiteCommand("CREATE TABLE Messages(x); INSERT INTO Messages VALUES(1); CREATE TABLE Chats(x); CREATE TABLE Accounts(x); INSERT INTO Accounts VALUES(1);", con).ExecuteNonQuery();
            }

            Assert.True(_container.Resolve<IDigitalTracesCommand>("chatlogsskypescanner").Execute(_session));

            var items = _container.Resolve<ICleanerItemsServiceHost>();
            items.QueryResultItems(new CleanerCategoryArgs { Cleaner = MasterScannerScanner.ChatLogs, Category = "cat_Skype" });
            CleanerItemsResponse shown;
            while ((shown = items.GetResultItems(new CleanerGetResultItemsArgs { Cleaner = MasterScannerScanner.ChatLogs })).Response == EResponse.Busy)
                Thread.Sleep(50);
            var row = shown.Items.Single().Dictionary.ToDictionary(i => i.Key, i => i.Value);
            Assert.Equal("main.db", row["FileName"]);
            Assert.Equal("cat_ChatLogs_Messages", row["DisplayName"]);
            Assert.Equal(true, row["Checked"]);

            // The cleaner first lists the running processes (is Skype open?); under Mono that listing can throw while
            // other processes exit, and the cleaner then answers false: such a run is tried again.
            Assert.True(Enumerable.Range(0, 3).Any(_ => _container.Resolve<IDigitalTracesCommand>("chatlogsskypecleaner").Execute(_session)));
            Assert.Equal(0, Count(mainDb, "Messages"));
            Assert.Equal(1, Count(mainDb, "Accounts"));
            Assert.Empty(_container.Resolve<IDatabaseService>().Select("TracesChatLogs", new Dictionary<string, string>()));
        }

        // With only Application usage ticked (the traces page's ApplicationUsage), the host's scan and clean find that
        // group's scanners and its cleaner and run them to the end.
        [Fact]
        public void ApplicationUsageScanAndCleanReachTheirScannersAndCleaner()
        {
            var usage = new List<MasterScannerScanner> { MasterScannerScanner.ApplicationUsage };
            var scanner = _container.Resolve<IMasterScannerServiceHost>();
            var cleaner = _container.Resolve<IMasterCleanerServiceHost>();

            Assert.Equal(EResponse.OK, scanner.StartScan(new MasterScannerStartScanArgs { SessionId = _session, Scanners = usage }).Response);
            Assert.True(SpinWait.SpinUntil(() => scanner.GetStatus().Response != EResponse.InProgress, 60000));
            Assert.Equal(EResponse.Done, cleaner.StartClean(new MasterCleanerStartCleanArgs { SessionId = _session, Cleaners = usage }).Response);
            Assert.True(SpinWait.SpinUntil(() => cleaner.GetStatus().Response != EResponse.InProgress, 60000));
        }

        // A Windows history scan finds 2 files in %appdata%'s Recent folder and 1 in %localappdata%'s History, two
        // categories of Application usage. The traces page's Edit hands the cleaner to the categories page and shows it;
        // the rows it makes of the answer its proxy gets carry each category's name and counts, and opening a row hands
        // that category to the details page, whose query lists the category's items. Under Mono the pages' own answer
        // handlers can't run (the Dispatcher has no Invoke(Action); the details page holds a WPF CollectionViewSource), so
        // the test takes the answers from the proxy and makes the rows with the categories page's ToCategoryInfo.
        [Fact]
        public void TracesCategoriesPageListsEachCategoryAndOpensIt()
        {
            File.AppendAllText(SessionFile, "localappdata=" + Path.Combine(_dir, "Local") + "\n");
            foreach (var file in new[] { @"Roaming\a.lnk", @"Roaming\b.lnk", @"Local\c.lnk" })
            {
                var path = Path.Combine(_dir, Path.GetDirectoryName(file), "Microsoft", "Windows", file.StartsWith("Local") ? "History" : "Recent", Path.GetFileName(file));
                Directory.CreateDirectory(Path.GetDirectoryName(path));
                File.WriteAllText(path, file);
            }
            Assert.True(_container.Resolve<IDigitalTracesCommand>("windowshistoryscanner").Execute(_session));

            using (var ui = new UnityContainer())
            {
                ui.Resolve<Core.Client.Module>().Initialize();
                ui.RegisterInstance<IClientCommunicationService>(new Pipe { Host = _container });
                ui.RegisterType<object, MainWindowViewModel>(nameof(MainWindowViewModel), new ContainerControlledLifetimeManager());
                var service = ui.Resolve<ICleanerItemsServiceClient>();
                var answers = new BlockingCollection<CleanerCategoriesResponse>();
                var items = new BlockingCollection<CleanerItemsResponse>();
                service.OnResultCategories += (sender, answer) => answers.Add(answer);
                service.OnResultItems += (sender, answer) => items.Add(answer);
                Messenger.Default.Register<TracesShowDetailsInitializeMessage>(this, m => service.QueryResultItems(new CleanerCategoryArgs { Cleaner = m.Cleaner, Category = m.Category }));

                var page = ui.Resolve<DigitalTracesCategoriesViewModel>();
                Messenger.Default.Send(new TracesShowCategoriesInitializeMessage { Cleaner = MasterScannerScanner.ApplicationUsage });
                page.OnShowView();
                Assert.True(answers.TryTake(out var categories, 30000));
                var toRow = typeof(DigitalTracesCategoriesViewModel).GetMethod("ToCategoryInfo", BindingFlags.NonPublic | BindingFlags.Instance);
                var rows = categories.Categories.Select(c => (CategoryInfo)toRow.Invoke(page, new object[] { c })).OrderBy(r => r.Category).ToList();
                Assert.Equal(new[] { "cat_Files_Folders_MRU", "cat_Internet_History" }, rows.Select(r => r.Category));
                Assert.Equal(new[] { 2L, 1L }, rows.Select(r => r.TotalCount));
                Assert.Equal(new[] { 2L, 1L }, rows.Select(r => r.CheckedCount));
                Assert.All(rows, r => Assert.True(r.IsChecked));

                page.OpenDetailsCommand.Execute(rows[0]);
                Assert.True(items.TryTake(out var shown, 30000));
                Assert.Equal(new object[] { "a.lnk", "b.lnk" }, shown.Items.Select(i => i.Dictionary.Single(d => d.Key == "ItemName").Value).OrderBy(n => n));
            }
        }
    }
}
