/*
 * Tests single optimizer jobs one at a time: shredding passes and safety levels, the pipe message
 * envelope, desktop consolidation, error report parsing and upload, the host database schema, and
 * starter switch parsing. Each test instance owns a temp folder, and NewFile writes fixture files
 * into it. The error report test sets up a one-request HttpListener on a random local port and
 * waits for the processor to post to it. WithoutExplorer runs actions whose final shell refresh
 * cannot load off Windows, and it swallows only missing-DLL and missing-entry-point errors.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using Dalrotia.Optimizer.Common.ErrorReporter;
using Dalrotia.Optimizer.Core.Common.Library.FileShredder.Model;
using Dalrotia.Optimizer.Core.Common.Library.FileShredder.Model.PseudoRandomGenerators;
using Dalrotia.Optimizer.Core.Services.Interface;
using Dalrotia.Optimizer.DesktopCleaner;
using Dalrotia.Optimizer.Infrastructure.Communication.Pipes;
using Dalrotia.Optimizer.UI.ShellExtension;
using Xunit;

namespace Dalrotia.Optimizer.Tests
{
    public class OptimizerJobTests : IDisposable
    {
        private readonly string _dir = Path.Combine(Path.GetTempPath(), "opt-" + Guid.NewGuid().ToString("N"));

        public OptimizerJobTests() { Directory.CreateDirectory(_dir); }

        public void Dispose() { try { Directory.Delete(_dir, true); } catch (IOException) { } }

        private string NewFile(string name, string text = "data")
        {
            var path = Path.Combine(_dir, name);
            File.WriteAllText(path, text);
            return path;
        }

        // The menus end by asking Explorer to refresh (shell32), which is not there under Mono.
        private static void WithoutExplorer(Action action)
        {
            try { action(); } catch (DllNotFoundException) { } catch (EntryPointNotFoundException) { }
        }

        // FileShredder.Start first checks each file's Windows ACL (File.GetAccessControl), which Mono lacks,
        // so it reports FileNotAllowed here; the overwrite passes behind it run on the file's stream.
        [Theory]
        [InlineData(ShredderMethods.Basic_Random_1_Pass)]
        [InlineData(ShredderMethods.US_DoD_522022_M_E__3_Passes)]
        public void Shredder_passes_overwrite_a_file(ShredderMethods method)
        {
            var file = NewFile("secret.txt", new string('x', 5000));
            // Registers the cryptographic generator with the manager; the passes below draw their
            // bytes from the generator GetSelectedRNDMGen returns.
            PseudoRNDMGenManager.Instance.RegisterPseudoRNDMGenerators(new RNGCryptoNumberGen(), true);
            var deletion = DeletionMethodFactory.GetSelectedDeletionMethod(method);
            deletion.Reset();

            // The file is opened directly through StreamInfo, skipping Start and its ACL check;
            // with long.MaxValue passed as the length, the file must still be 5000 bytes
            // afterwards.
            using (var stream = new StreamInfo(file).Open(FileMode.Open, FileAccess.ReadWrite))
                deletion.OverwriteWithPasses(stream, long.MaxValue, PseudoRNDMGenManager.Instance.GetSelectedRNDMGen());

            var bytes = File.ReadAllBytes(file);
            Assert.Equal(5000, bytes.Length);
            // At most 999 of the 5000 bytes may still be x: random overwriting leaves about 1 in
            // 256 by chance, roughly 20 bytes, far below that limit.
            Assert.True(bytes.Count(b => b == (byte)'x') < 1000);
        }

        [Fact]
        public void Shredder_methods_have_their_safety_level()
        {
            Assert.Equal(SafetyMode.Basic, DeletionMethodFactory.ShredderMethodSafetyLevel(ShredderMethods.Basic_Random_1_Pass));
            Assert.Equal(SafetyMode.Military, DeletionMethodFactory.ShredderMethodSafetyLevel(ShredderMethods.Gutmann__35_Passes));
        }

        [Fact]
        public void Message_envelope_round_trips_a_request_in_a_pipe_packet()
        {
            // The args type is registered with the envelope before wrapping so the parser can map
            // its type name back to FileShredderArgs.
            MessageEnvelope.AdditionalTypes(new[] { typeof(FileShredderArgs) });
            var request = new FileShredderArgs(new List<string> { @"C:\a.txt" }, ShredderMethods.Gutmann__35_Passes) { Method = "Start", Token = "t1" };

            // CreateXml builds the message text and AssembleResponse adds the id 7; the trailing
            // line break is trimmed before ParseMessage splits the id back out.
            var packet = ContractExtensions.CreateXml(request).AssembleResponse("7");
            var body = MessageCoordinator.ParseMessage(packet.TrimEnd('\r', '\n'), out var id);
            var back = (FileShredderArgs)body.Wrap().Message;

            Assert.Equal("7", id);
            Assert.Equal("Start", back.Method);
            Assert.Equal(ShredderMethods.Gutmann__35_Passes, back.DeletionMethod);
            Assert.Equal(@"C:\a.txt", back.FileNames.Single());
        }

        [Fact]
        public void Desktop_cleaner_moves_files_by_extension_and_by_age()
        {
            var doc = NewFile("letter.docx");
            var img = NewFile("photo.jpg");
            var old = NewFile("old.bin");
            // Created 400 days ago, which is past the 30-day cutoff given to ConsolidateByTime.
            File.SetCreationTimeUtc(old, DateTime.UtcNow.AddDays(-400));
            var cleaner = new Dalrotia.Optimizer.UI.ShellExtension.DesktopCleaner();

            // Documents are consolidated first, then old files, into the same Archive folder; the
            // photo matches neither and must stay where it is.
            WithoutExplorer(() => cleaner.ConsolidateByExtension(DesktopCleanerFileTypeCategory.Documents, _dir, "Archive"));
            WithoutExplorer(() => cleaner.ConsolidateByTime(TimeCategory.OldCreated, 30, _dir, "Archive"));

            // The search is recursive because archived files may sit in subfolders of Archive.
            var archived = Directory.GetFiles(Path.Combine(_dir, "Archive"), "*", SearchOption.AllDirectories).Select(Path.GetFileName).ToList();
            Assert.Contains("letter.docx", archived);
            Assert.True(File.Exists(img));
            Assert.False(File.Exists(doc));
        }

        [Fact]
        public void Error_report_is_parsed_scrubbed_and_sent_to_the_dsn()
        {
            var message = "NullReferenceException " + Guid.NewGuid();
            NewFile("crash.txt", "Version: 10.10.16.2308\nException message: " + message + "\n  at X.Y()\nModules:\nm.dll\n");
            // A random port between 20000 and 39999 lowers the chance of clashing with another
            // run.
            var port = 20000 + new Random().Next(20000);
            using (var listener = new HttpListener())
            {
                listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
                listener.Start();
                string body = null;
                // The thread answers exactly one request with a JSON id and keeps the request body
                // for the asserts.
                var server = new Thread(() =>
                {
                    var ctx = listener.GetContext();
                    using (var reader = new StreamReader(ctx.Request.InputStream)) body = reader.ReadToEnd();
                    var answer = Encoding.UTF8.GetBytes("{\"id\":\"abc\"}");
                    ctx.Response.OutputStream.Write(answer, 0, answer.Length);
                    ctx.Response.Close();
                });
                server.Start();

                // The DSN's key@host/42 form points the processor at the local listener; it reads
                // crash.txt from the folder and posts it.
                new ErrorReportsProcessor("OptimizerTest" + port, "free", "http://key@127.0.0.1:" + port + "/42").ProcessDirectory(_dir);

                // If no request arrives within 20 seconds the thread never ends and the test
                // fails; the body must hold the message but not the server or user name fields.
                Assert.True(server.Join(TimeSpan.FromSeconds(20)));
                Assert.Contains(message, body);
                Assert.DoesNotContain("server_name", body);
                Assert.DoesNotContain("username", body);
            }
        }

        [Fact]
        public void Error_report_without_version_is_invalid()
        {
            // A Version line is what makes a report valid; the same exception text without one is
            // rejected.
            Assert.True(new ErrorReportParser(NewFile("a.txt", "Version: 1.2.3\nException message: boom\n")).IsValid());
            Assert.False(new ErrorReportParser(NewFile("b.txt", "Exception message: boom\n")).IsValid());
        }

        [Fact]
        public void Host_database_creates_its_schema_and_reads_settings_back()
        {
            using (var container = new Microsoft.Practices.Unity.UnityContainer())
            {
                var module = Microsoft.Practices.Unity.UnityContainerExtensions.Resolve<Dalrotia.Optimizer.Core.Host.Database.Module>(container);
                // The path is set before Initialize so the schema is created in the test folder.
                module.DatabaseName = Path.Combine(_dir, "brain.sqlite");
                module.Initialize();
                var db = Microsoft.Practices.Unity.UnityContainerExtensions.Resolve<Dalrotia.Optimizer.Infrastructure.Database.IDatabaseService>(container);

                Assert.True(db.Exists("CleanerStatistics"));
                Assert.True(db.Insert("CustomerValue", new Dictionary<string, string> { { "Key", "Scans" }, { "Value", "3" } }));
                var rows = db.Select("CustomerValue", new Dictionary<string, string> { { "Key", "Scans" } });
                Assert.Equal("3", rows.Single()["Value"]);
                ((IDisposable)db).Dispose();
            }
        }

        [Fact]
        public void Starter_reads_its_switches_case_insensitively()
        {
            // -UMH matches -umh, so the lookup ignores case; a switch that is absent gives false.
            Assert.True(Dalrotia.Optimizer.Core.Common.Starter.Utils.ParamExists(new[] { "-UMH", "-stest" }, "-umh"));
            Assert.False(Dalrotia.Optimizer.Core.Common.Starter.Utils.ParamExists(new[] { "-launch" }, "-umh"));
        }
    }
}
