/*
 * Two service tests run against the container and temp folder inherited from HostModuleTests
 * (_container, _dir). The duplicate-finder test writes a small file tree, starts a scan, polls
 * progress until it reports completion, and then reads the one result. The boot-time test calls
 * the service once and checks the registry value it wrote. Afterwards it restores that value, so
 * later runs find the registry as before.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using Dalrotia.SystemSpeedup.Core.Common.Library;
using Dalrotia.SystemSpeedup.Core.Common.Library.VirtualFileSystem;
using Dalrotia.SystemSpeedup.Core.Services.Interface;
using Microsoft.Practices.Unity;
using Xunit;

namespace Dalrotia.SystemSpeedup.Tests
{
    /// <summary>Host services (095) resolved from the host Module.</summary>
    public class HostServicesFinderBootTimeTests : HostModuleTests
    {
        /// <summary>
        /// Writes content to _dir/tree/name, creating any subfolders the name contains, and returns
        /// the full path so assertions can compare result paths with it.
        /// </summary>
        private string Write(string name, byte[] content)
        {
            var path = Path.Combine(_dir, "tree", name);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllBytes(path, content);
            return path;
        }

        [Fact] // duplicate finder: files that differ after their first 4 KB, or only in a last byte, are not copies
        public void Duplicate_finder_compares_past_the_first_block_and_the_last_bytes()
        {
            // The pattern is 10000 bytes of i*7 cut to a byte, so each file spans more than two 4
            // KB blocks. copy1 and copy2 are the only files with equal content.
            var pattern = Enumerable.Range(0, 10000).Select(i => (byte)(i * 7)).ToArray();
            var copy = Write("a/copy1.txt", pattern);
            var copy2 = Write("b/copy2.txt", pattern);
            var middle = (byte[])pattern.Clone();
            middle[9000] ^= 1; // same size and first 8 KB as the copies
            Write("c/tail.txt", middle);
            // A 6000-byte pair: index 5000 lies past the first 4096 bytes and far from the end, so
            // only a full comparison can tell the two apart.
            var small = pattern.Take(6000).ToArray();
            Write("d/six1.txt", small);
            small[5000] ^= 1; // same first 4 KB
            Write("d/six2.txt", small);
            // Six-byte files that differ only in their last byte. They are scanned at all only
            // because IgnoreSmallFiles is false below.
            Write("e/end1.txt", new byte[] { 1, 2, 3, 4, 5, (byte)'A' });
            Write("e/end2.txt", new byte[] { 1, 2, 3, 4, 5, (byte)'a' });

            var finder = _container.Resolve<IDuplicateFileFinderServiceHost>();
            Assert.Equal(EResponse.Response_OK, finder.StartScan(new DuplicateFileFinderStartScanArgs
            {
                SessionId = Process.GetCurrentProcess().SessionId, SearchPaths = new List<string> { Path.Combine(_dir, "tree") },
                FileTypes = new List<KnownFileTypes> { KnownFileTypes.Document }, IgnoreSmallFiles = false
            }).Response);
            // Polls every 50 ms for at most 60 seconds. If the scan never completes, the loop
            // simply ends and the assertions below fail on whatever result exists.
            var until = DateTime.Now.AddSeconds(60);
            while (finder.QueryProgress().Response != EResponse.Response_Completed && DateTime.Now < until)
                Thread.Sleep(50);

            // Exactly one duplicate group must be found, holding both copies sorted by path (a/
            // before b/).
            var duplicate = Assert.Single(finder.QueryScanResult().DuplicateFiles);
            Assert.Equal(new[] { copy, copy2 }, duplicate.Files2.Select(f => f.Path).OrderBy(p => p));
        }

        [Fact] // boot time: turning the calculation on may be the service's first call; it sets CalculateBootTime
        public void Boot_time_calculation_can_be_enabled_as_the_first_call()
        {
            var key = Path.Combine(GlobalDefinitions.RegKey, "BootOptimizer");
            var registry = _container.Resolve<IRegistryBackend>();
            // The value before the test, or null when it is absent, kept so the finally block can
            // put the registry back.
            var before = registry.GetValue(key, "CalculateBootTime", null);
            try
            {
                Assert.Equal(EResponse.Ok, _container.Resolve<IBootTimeServiceHost>().EnableCalculation().Response);
                // Expected is a boxed int 1, so the value must read back as a DWORD and not as a
                // string or a long.
                Assert.Equal(1, registry.GetValue(key, "CalculateBootTime", null));
            }
            finally
            {
                // Deletes the value when it did not exist before; otherwise writes the old value
                // back as a DWORD.
                if (before == null) registry.DeleteValue(key, "CalculateBootTime");
                else registry.SetValue(key, "CalculateBootTime", before, Microsoft.Win32.RegistryValueKind.DWord);
            }
        }
    }
}
