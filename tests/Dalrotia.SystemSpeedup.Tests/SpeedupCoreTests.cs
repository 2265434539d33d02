/*
 * Tests host-side building blocks without a running host: the database module with its SQLite file
 * and statistics helpers, the boost-profile table loader, pipe message dispatch, a three-pass
 * shredding method and an enum switch helper. Each test builds only what it needs. Every file it
 * writes goes under a per-instance temp folder that the constructor creates and Dispose deletes.
 * xUnit makes a new instance per test, so tests never share that folder.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Pipes;
using System.Linq;
using System.Threading;
using Dalrotia.SystemSpeedup.Core.Common.Library.FileShredder.Model;
using Dalrotia.SystemSpeedup.Core.Common.Library.FileShredder.Model.DeletionMethods;
using Dalrotia.SystemSpeedup.Core.Common.Library.FileShredder.Model.PseudoRandomGenerators;
using Dalrotia.SystemSpeedup.Core.Host.Database;
using Dalrotia.SystemSpeedup.Core.Host.Library.WinServices;
using Dalrotia.SystemSpeedup.Core.Services.Interface;
using Dalrotia.SystemSpeedup.Infrastructure.Common;
using Dalrotia.SystemSpeedup.Infrastructure.Communication.Interface;
using Dalrotia.SystemSpeedup.Infrastructure.Communication.Pipes;
using Dalrotia.SystemSpeedup.Infrastructure.Database;
using Dalrotia.SystemSpeedup.Infrastructure.Database.SQLite;
using Microsoft.Practices.Unity;
using Xunit;

namespace Dalrotia.SystemSpeedup.Tests
{
    public class SpeedupCoreTests : IDisposable
    {
        private readonly string _dir = Path.Combine(Path.GetTempPath(), "ssc-" + Guid.NewGuid().ToString("N"));

        public SpeedupCoreTests() { Directory.CreateDirectory(_dir); }

        /// <summary>
        /// A folder still in use makes Delete throw IOException; it is ignored so cleanup never
        /// fails a test.
        /// </summary>
        public void Dispose() { try { Directory.Delete(_dir, true); } catch (IOException) { } }

        [Fact] // the host database module: registers its services into the container, creates brain.sqlite, keeps statistics
        public void Database_module_registers_services_creates_brain_sqlite_and_keeps_statistics()
        {
            using (var container = new UnityContainer())
            {
                // Resolving Module lets Unity inject the container itself, which the next line
                // confirms.
                var module = container.Resolve<Module>();
                Assert.Same(container, module.Container);
                // DatabaseName must be set before Initialize, which creates the file at that path
                // together with its tables.
                module.DatabaseName = Path.Combine(_dir, "brain.sqlite");
                module.Initialize();

                var db = container.Resolve<IDatabaseService>();
                // The cast to DatabaseService is needed to reach the Db backend it holds, which
                // must be the SQLite one.
                Assert.IsType<DatabaseBackendSQLite>(((DatabaseService)db).Db);
                Assert.True(File.Exists(module.DatabaseName));
                Assert.True(db.Exists("DbSchema") && db.Exists("CleanerStatistics") && db.Exists("UserBenefits"));

                // Two increments of the same counter add up: 5 + 7 gives 12.
                DbAccessHelper.IncrementLongValue(db, "CleanerStatistics", "FilesCleaned", 5);
                DbAccessHelper.IncrementLongValue(db, "CleanerStatistics", "FilesCleaned", 7);
                Assert.True(DbAccessHelper.ReadLongValue(db, "CleanerStatistics", "FilesCleaned", out var total));
                Assert.Equal(12, total);
                // Reading a counter that has no row returns false and sets the out value to -1.
                Assert.False(DbAccessHelper.ReadLongValue(db, "CleanerStatistics", "Missing", out var none));
                Assert.Equal(-1, none);
                db.Dispose();
            }
        }

        [Fact] // power profiles: the boost profile table (CSV) gives one profile per "Mode" column with its "Y" services
        public void Boost_profiles_are_read_from_the_profile_table()
        {
            // Semicolon-separated table where the columns after NotOnOS are modes. A Y under a
            // mode puts that row's OsServiceName into the mode's profile, and the IME row carries
            // chinese in NotOnOS.
            const string table = "Name;OsServiceName;Registry-Setting;NotOnOS;Gaming Mode;Work Mode\n" +
                                 "Print spooler;Spooler;PrintSpooler;;Y;N\n" +
                                 "Search;WSearch;Search;;Y;Y\n" +
                                 "Pinyin IME;ChsIME;Ime;chinese;Y;Y\n";
            // The current directory is process-wide, so the old one is saved and put back in
            // finally after the test points it at _dir.
            var cwd = Environment.CurrentDirectory;
            try
            {
                Directory.SetCurrentDirectory(_dir);
                Directory.CreateDirectory(Path.Combine(_dir, "sdf"));
                File.WriteAllText(Path.Combine(_dir, "sdf", "BoostProfiles.sdf.clear"), table);
                // On Windows this names the same file again. Elsewhere the backslash is part of a
                // file name in _dir, so the table is present whether its path is joined with
                // separators or written with a backslash.
                File.WriteAllText(Path.Combine(_dir, @"sdf\BoostProfiles.sdf.clear"), table);
                var settings = new RegistryServiceSettings();

                // Loaded for culture zh-CN, so the row whose NotOnOS holds chinese is expected in
                // no profile.
                var profiles = new ProfileManager(null).LoadProfiles(settings, "zh-CN");

                Assert.Equal(new[] { "Gaming Mode", "Work Mode" }, profiles.Keys.OrderBy(k => k));
                // Gaming Mode takes Spooler and WSearch, both marked Y, but not ChsIME, which is
                // excluded for the culture.
                Assert.Equal(new[] { "Spooler", "WSearch" }, profiles["Gaming Mode"].Services.Keys.OrderBy(k => k));
                // Work Mode has N for Spooler, so only WSearch is left.
                Assert.Equal(new[] { "WSearch" }, profiles["Work Mode"].Services.Keys);
                // Loading also fills the settings' map from OsServiceName to the Registry-Setting
                // column.
                Assert.Equal("PrintSpooler", settings.ServiceRegValues["Spooler"]);
            }
            finally { Directory.SetCurrentDirectory(cwd); }
        }

        /// <summary>
        /// Target of the dispatch test: records the token of each request that reaches Ping and
        /// answers Finished.
        /// </summary>
        public class EchoService
        {
            public readonly List<string> Calls = new List<string>();
            public DefaultResponse Ping(DefaultArgs args) { Calls.Add(args.Token); return new DefaultResponse { Response = EResponse.Finished }; }
        }

        /// <summary>
        /// Opens the protected MessageReceived path of HostPipeServiceBase, so a line can be
        /// dispatched without a connected client.
        /// </summary>
        private class TestHostPipe : HostPipeServiceBase
        {
            /// <summary>
            /// AccessToken is the token a request must carry for its method to be called.
            /// </summary>
            public TestHostPipe() { m_cancellationToken = new CancellationTokenSource(); AccessToken = "secret"; }
            /// <summary>
            /// Lets any client connect, so no identity check runs against the test pipe.
            /// </summary>
            protected override bool ClientIsAllowedToConnect(NamedPipeServerStream serverStream) => true;
            /// <summary>
            /// Splits an id#message line into its id and message, then hands both to the base class
            /// with the stream a reply would go to.
            /// </summary>
            public void Receive(string line, NamedPipeServerStream stream)
            {
                var message = MessageCoordinator.ParseMessage(line, out var id);
                MessageReceived(id, message, stream);
            }
        }

        // The reply itself is not sent here: SendResponse first waits for the pipe to drain, which is Windows-only.
        [Fact] // host pipe: an "id#message" line is dispatched by its method name to the service; a wrong token or an unknown method is not
        public void Host_pipe_dispatches_requests_by_method_name()
        {
            using (var server = new NamedPipeServerStream("ssc-" + Guid.NewGuid().ToString("N"), PipeDirection.InOut, 1, PipeTransmissionMode.Byte, PipeOptions.Asynchronous))
            {
                var service = new EchoService();
                var host = new TestHostPipe { ParentType = typeof(EchoService), ParentObject = service };
                // Called before any message is parsed, for the assembly that holds
                // DefaultResponse.
                typeof(DefaultResponse).Assembly.RegisterAdditionalTypes();

                // Three requests: a valid one, one with the wrong token, and one naming a method
                // EchoService lacks.
                foreach (var request in new[] { new DefaultArgs { Method = "Ping", Token = "secret" }, new DefaultArgs { Method = "Ping", Token = "wrong" }, new DefaultArgs { Method = "Missing", Token = "secret" } })
                    host.Receive(MessageCoordinator.AssembleNewMessage(request.CreateXml(), out _).TrimEnd(), server);

                // Only the first request reaches Ping; the other two are dropped without a call.
                Assert.Equal(new List<string> { "secret" }, service.Calls);
            }
        }

        [Fact] // shredding: a DoD 3-pass method overwrites a file's bytes in place (zeros, ones, random), then the file is deleted
        public void Shredder_overwrites_a_file_with_its_passes_and_deletes_it()
        {
            var file = Path.Combine(_dir, "secret.txt");
            File.WriteAllText(file, new string('x', 5000));
            // Registers the crypto generator and selects it, so GetSelectedRNDMGen below returns
            // it.
            PseudoRNDMGenManager.Instance.RegisterPseudoRNDMGenerators(new RNGCryptoNumberGen(), true);
            var method = new DoDMethod3P();
            var passes = new List<int>();
            // Records the pass number each time a pass reports no bytes remaining, which gives one
            // entry per finished pass.
            method.Progress += (size, pass, remaining) => { if (remaining == 0) passes.Add(pass); };

            // The file is opened for read and write without truncation, so the passes overwrite
            // the existing 5000 bytes in place.
            using (var stream = new FileStream(file, FileMode.Open, FileAccess.ReadWrite))
                method.OverwriteWithPasses(stream, long.MaxValue, PseudoRNDMGenManager.Instance.GetSelectedRNDMGen());

            Assert.Equal(new List<int> { 0, 1, 2 }, passes);
            Assert.Equal(SafetyMode.Military, method.Mode);
            var bytes = File.ReadAllBytes(file);
            Assert.Equal(5000, bytes.Length);
            // After a final random pass, about 5000 / 256 ≈ 20 bytes equal 'x' by chance. Fewer
            // than 200 therefore shows the text is gone, with a wide margin.
            Assert.True(bytes.Count(b => b == (byte)'x') < 200);
            // The overwritten file is then removed through the library's own delete.
            OwnFileSystem.DeleteFile(new FileInfo(file));
            Assert.False(File.Exists(file));
        }

        /// <summary>
        /// Two-member enum for the switch test; Blue is not among its members.
        /// </summary>
        private enum Color { Red, Green }

        [Fact] // the switch helper of the infrastructure runs the action for a value naming an enum member and rejects a non-enum type
        public void Switch_runs_only_for_enum_member_names()
        {
            var seen = new List<Color>();
            "Green".Switch<Color>(seen.Add);
            "Blue".Switch<Color>(seen.Add);
            Assert.Equal(Color.Green, Assert.Single(seen));
            // int is not an enum type, so Switch throws ArgumentException.
            Assert.Throws<ArgumentException>(() => "1".Switch<int>(i => { }));
        }
    }
}
