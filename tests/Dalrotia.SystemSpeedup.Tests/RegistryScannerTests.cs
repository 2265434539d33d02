using System;
using System.IO;
using System.Linq;
using Dalrotia.Optimizer.Analyzer;
using Dalrotia.Optimizer.Analyzer.Scanners;
using Microsoft.Win32;
using Xunit;

namespace Dalrotia.SystemSpeedup.Tests
{
    public class RegistryScannerTests : IDisposable
    {
        private const string Patch = @"Installer\Patches\RegistryScannerTests";
        private readonly string _dir = Path.Combine(Path.GetTempPath(), "ssm-" + Guid.NewGuid().ToString("N"));

        public void Dispose() { try { Registry.ClassesRoot.DeleteSubKeyTree(Patch); } catch (ArgumentException) { } }

        // Rule 111 reads every value of a patch's network source list; a number among them is skipped,
        // the paths after it are still checked.
        [Fact]
        public void Registry_scan_counts_each_missing_source_path_of_a_key_that_also_holds_a_number()
        {
            using (var net = Registry.ClassesRoot.CreateSubKey(Patch + @"\SourceList\Net"))
            {
                net.SetValue("Type", 1, RegistryValueKind.DWord);
                net.SetValue("1", Path.Combine(_dir, "a"));
                net.SetValue("2", Path.Combine(_dir, "b"));
            }
            long issues = 0;
            Assert.True(new RegistryScanner().CalculateJunk(ref issues));
            Assert.Equal(2u, RegistryDefinitions.Rules.Single(rule => rule.Index == 111).MatchCount);
        }

        // The device-event analyzer's junk rules (062): a folder not found, as ProgramFiles(x86) on 32-bit Windows (unset
        // here, as is windir), leaves its rule an empty path, not the rule's own part under the drive root.
        [Fact]
        public void Junk_rules_of_a_folder_not_found_point_under_no_drive_root()
        {
            Environment.SetEnvironmentVariable("appdata", _dir); // set on every Windows account
            try
            {
                Assert.Null(Environment.GetEnvironmentVariable("ProgramFiles(x86)"));
                // read in a lambda: Mono may build the rules when the code that reads them is compiled, before appdata is set
                var paths = new Func<System.Collections.Generic.List<string>>(() => Dalrotia.SystemSpeedup.Analyzer.JunkDefinitions.Rules.SelectMany(rule => rule.Paths).ToList())();
                Assert.DoesNotContain(paths, path => path.StartsWith(@"\"));
                Assert.Contains("", paths);
            }
            finally { Environment.SetEnvironmentVariable("appdata", null); }
        }
    }
}
