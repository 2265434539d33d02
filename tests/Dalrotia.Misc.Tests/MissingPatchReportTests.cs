/*
 * Builds a scan result holding one machine, one product and one missing patch with two file tests,
 * serializes it to the raw XML format, and checks the single Bulletin element. The first file test
 * has two versions present; the second has no installed version and fails with FileNotFound.
 */
using System;
using System.Linq;
using System.Xml.Linq;
using ST.Engines;
using ST.Engines.Interop.Patch;
using Xunit;

namespace Dalrotia.Misc.Tests
{
    public class MissingPatchReportTests
    {
        [Fact]
        public void ReportOfAMissingPatchWithTwoFailedFileTestsIsWritten()
        {
            var tests = new PatchDetectionTestResults(CollectiveTestResult.TestFailed, CollectiveTestResult.NoTestsDefined, PatchScriptStatus.NoScript, null, null, new[]
            {
                new FileTestResult(@"C:\Windows\a.dll", new Version(6, 1, 2, 3), new Version(6, 1, 0, 0), default(FileTestAction), default(PatchFileError)),
                new FileTestResult(@"C:\Windows\b.dll", new Version(6, 1, 2, 3), null, default(FileTestAction), PatchFileError.FileNotFound)
            });
            var patch = new ReportablePatch("MS20-002", InstallState.Missing, null, false, tests, "KB2", new PatchSpecifier(Guid.NewGuid(), false, 0), "Q2", false, 0, false,
                SeverityLevel.Critical, new RegistryIndicator[0], new RegistryIndicator[0]);
            var product = new ProductResult(new ReportableServicePack[0], true, 1, "SP1", Guid.NewGuid(), 1, 42, Guid.NewGuid(), true, false, false, null, Guid.Empty,
                new[] { patch }, new ReportablePatch[0], "Windows", 0x409);
            var result = new ScanResult(new CompletionToken(new byte[] { 1 }), "S-1-5-18", DateTime.UtcNow, DateTime.UtcNow, new Version(9, 3), DateTime.UtcNow,
                new Version(1, 0), "LAB", "HOST", new[] { new MachineResult("PC1", null, "LAB", false, 1, 0, null, new[] { product }) });

            // Single() fails the test if the serializer writes more or fewer than one Bulletin, so
            // both file tests must fold into one element.
            var bulletin = XDocument.Load(ScanResultSerializer.ToRawFormatXmlStream(result)).Descendants("Bulletin").Single();

            // The expected File is a.dll, the test with a version present, and not b.dll, whose
            // test ended in FileNotFound.
            Assert.Equal(("Missing", @"C:\Windows\a.dll"), ((string)bulletin.Attribute("InstallState"), (string)bulletin.Attribute("File")));
        }
    }
}
