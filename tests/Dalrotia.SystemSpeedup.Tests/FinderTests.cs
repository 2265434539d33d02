/*
 * Checks the host's duplicate, large file, large folder and file search services and its exclusion
 * list against files written under _dir/tree. Each test writes its tree, starts the service for
 * the current process's session, polls with WaitFor until the finished state and then checks the
 * result. _dir and _container come from HostModuleTests.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using Dalrotia.SystemSpeedup.Core.Common.Library.VirtualFileSystem;
using Dalrotia.SystemSpeedup.Core.Services.Interface;
using Dalrotia.SystemSpeedup.Infrastructure.Database;
using Microsoft.Practices.Prism.Modularity;
using Microsoft.Practices.Unity;
using Xunit;
using DatabaseModule = Dalrotia.SystemSpeedup.Core.Host.Database.Module;
using HostModule = Dalrotia.SystemSpeedup.Core.Host.Services.Module;

namespace Dalrotia.SystemSpeedup.Tests
{
    /// <summary>The host's file finders (095) on a temp tree, resolved from the host Module as the host program joins them.</summary>
    public class FinderTests : HostModuleTests
    {
        /// <summary>
        /// Every start call is made for the session of the test process.
        /// </summary>
        private readonly int _session = Process.GetCurrentProcess().SessionId;



        /// <summary>
        /// Creates the parent folders as needed and returns the full path, so tests can compare it
        /// with paths the services report.
        /// </summary>
        private string Write(string name, byte[] content)
        {
            var path = Path.Combine(_dir, "tree", name);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllBytes(path, content);
            return path;
        }

        private static void WaitFor(Func<bool> done)
        {
            // WaitFor gives up after 60 seconds without failing, so a scan that never finishes
            // shows up as a failed assertion on its result.
            var until = DateTime.Now.AddSeconds(60);
            while (!done() && DateTime.Now < until)
                Thread.Sleep(50);
        }

        [Fact] // duplicate finder: files of one size and type are compared by content; small files are left out when asked
        public void Duplicate_finder_finds_copies_in_a_temp_tree()
        {
            // 20000 bytes with the pattern i*7 cut to a byte.
            var content = Enumerable.Range(0, 20000).Select(i => (byte)(i * 7)).ToArray();
            var original = Write("a/report.txt", content);
            var copy = Write("b/c/report copy.txt", content);
            // Flipping the lowest bit of byte 15000 after both copies are written keeps the length
            // at 20000 but makes other.txt differ.
            content[15000] ^= 1; // same size, other content
            Write("b/other.txt", content);
            // The two 3-byte files are identical but are dropped by IgnoreSmallFiles, so they form
            // no group.
            Write("small1.txt", new byte[] { 1, 2, 3 });
            Write("small2.txt", new byte[] { 1, 2, 3 });

            var finder = _container.Resolve<IDuplicateFileFinderServiceHost>();
            Assert.Equal(EResponse.Response_OK, finder.StartScan(new DuplicateFileFinderStartScanArgs
            {
                SessionId = _session, SearchPaths = new List<string> { Path.Combine(_dir, "tree") },
                FileTypes = new List<KnownFileTypes> { KnownFileTypes.Document }, IgnoreSmallFiles = true
            }).Response);
            WaitFor(() => finder.QueryProgress().Response == EResponse.Response_Completed);

            var result = finder.QueryScanResult();
            Assert.Equal(EResponse.Response_OK, result.Response);
            // Only one group is found, because other.txt has the same size but different content.
            var duplicate = Assert.Single(result.DuplicateFiles);
            Assert.Equal(content.Length, duplicate.Size);
            // Sorted by length, "a/report.txt" comes before "b/c/report copy.txt".
            Assert.Equal(new[] { original, copy }, duplicate.Files2.Select(f => f.Path).OrderBy(p => p.Length));
        }

        [Fact] // large file finder: files of 10 MiB and more of the asked types (a disk image counts as Other)
        public void Large_file_finder_lists_files_over_ten_megabytes()
        {
            // 1 KiB, well below the 10 MiB limit.
            Write("small.dat", new byte[1024]);
            // The file is created empty and then extended to 60 << 20 = 62914560 bytes without
            // writing its data.
            var big = Write("x/big.iso", new byte[0]);
            using (var stream = File.OpenWrite(big))
                stream.SetLength(60 << 20);
            // 12 MiB is above the limit, but audio is not among the types asked for, so the file
            // stays out.
            using (var stream = File.OpenWrite(Write("x/big.mp3", new byte[0]))) // audio: a type not asked for
                stream.SetLength(12 << 20);

            var finder = _container.Resolve<ILargeFileFinderServiceHost>();
            Assert.Equal(EResponse.Ok, finder.StartScan(new LargeFileFinderStartScanArgs
            {
                SessionId = _session, SearchPaths = new List<string> { Path.Combine(_dir, "tree") },
                FileTypes = new List<KnownFileTypes> { KnownFileTypes.Other, KnownFileTypes.Document }
            }).Response);
            WaitFor(() => finder.QueryProgress().Response == EResponse.Finished);

            var result = finder.QueryScanResult();
            Assert.Equal(EResponse.Ok, result.Response);
            var file = Assert.Single(result.LargeFiles);
            Assert.Equal(big, file.Path);
            // The reported size is the full 62914560 bytes set by SetLength.
            Assert.Equal(60 << 20, file.Size);
        }

        [Fact] // large folder finder: the searched folder's size is the sum of the files in its tree, counted once
        public void Large_folder_finder_sums_the_tree_once()
        {
            Write("a/one.bin", new byte[30000000]);
            Write("a/b/two.bin", new byte[20000000]);
            Write("c/three.bin", new byte[10000000]);
            Write("c/four.txt", new byte[12]);
            Write("five.txt", new byte[70000]);

            var finder = _container.Resolve<ILargeFolderFinderServiceHost>();
            Assert.Equal(EResponse.Ok, finder.StartScan(new LargeFolderFinderStartScanArgs { SessionId = _session, SearchPaths = new List<string> { Path.Combine(_dir, "tree") } }).Response);
            WaitFor(() => finder.QueryProgress().Response == EResponse.Finished);

            var root = finder.QueryScanResult(new LargeFolderFinderSelectedRootDriveArgs { RootDriveToFetch = 0 }).RootDrive;
            // 30000000 + 20000000 + 10000000 + 12 + 70000 = 60070012 bytes over five files, each
            // counted once at the root.
            Assert.Equal(60070012, root.RecursiveSize);
            Assert.Equal(5u, root.RecursiveFileCount);
        }

        [Fact] // file search: a name searched in a loaded temp tree ends Complete (what the UI lists on); the UI's sort orders reorder it
        public void File_search_finds_names_in_the_orders_the_ui_asks()
        {
            Write("b/report.txt", new byte[100]);
            Write("a/report2.txt", new byte[300]);
            Write("other.txt", new byte[10]);
            var search = _container.Resolve<IFileSearchServiceHost>();
            search.Load(new FileSearchLoadArgs { SessionId = _session, SearchPaths = new List<string> { Path.Combine(_dir, "tree") } });
            WaitFor(() => search.QueryLoadProgress().Response == EResponse.Complete);
            search.Search(new FileSearchSearchArgs { SessionId = _session, FilePattern = "report", FolderPattern = "", IgnoreCase = true, FilesOrFolders = FilesOrFolders.File, FileTypes = new List<KnownFileTypes> { KnownFileTypes.Document } });
            WaitFor(() => search.QuerySearchProgress().Response == EResponse.Complete);

            // Order returns file ids in the requested order, and each id is mapped to its name
            // through GetFile.
            Func<SearchOrder, string[]> names = order => search.Order(new FileSearchOrderArgs { Order = order }).FileIds
                .Select(id => search.GetFile(new FileSearchGetFileArgs { FileId = id }).File.FileName).ToArray();
            // By size, descending: 300 bytes before 100; other.txt does not match "report".
            Assert.Equal(new[] { "report2.txt", "report.txt" }, names(SearchOrder.FileSizeDesc));
            // By path, "a/report2.txt" comes before "b/report.txt".
            Assert.Equal(new[] { "report2.txt", "report.txt" }, names(SearchOrder.FilePath));
        }

        [Fact] // exclusion list: a saved file exclusion list comes back
        public void Exclusion_list_keeps_a_saved_file_list()
        {
            // The ProgramData folder is created before the service is resolved and the list is
            // read.
            Directory.CreateDirectory(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Dalrotia", "SystemSpeedup")); // as installed
            var exclusions = _container.Resolve<IExclusionListServiceHost>();
            // The current file list is kept so that finally can put it back.
            var before = exclusions.GetList(new GetExclusionListRequest { ExclusionType = ExclusionType.File }).List;
            var path = Path.Combine(_dir, "keep me.txt");
            try
            {
                // The input holds the same path twice and one blank entry, yet reading back gives
                // the path once.
                Assert.True(exclusions.SetList(new SetExclusionListRequest(ExclusionType.File, new[] { path, path, " " })).Result);
                Assert.Equal(new[] { path }, exclusions.GetList(new GetExclusionListRequest { ExclusionType = ExclusionType.File }).List);
                // Saving the file list adds nothing to the registry key list.
                Assert.Empty(exclusions.GetList(new GetExclusionListRequest { ExclusionType = ExclusionType.RegKey }).List.Where(p => p == path));
            }
            finally { exclusions.SetList(new SetExclusionListRequest(ExclusionType.File, before)); }
        }
    }
}
