/*
 * Checks the raw XML form of a scan result with two machines: one scanned, with a product and a
 * missing patch, and one not scanned, with a reason. The first test reads the root's
 * CompletionToken, each Machine element's IP or NotScanned reason, and the one Bulletin's id,
 * state, severity and needed file version. The second test checks that a failed native engine load
 * surfaces as a ScannerException.
 */
using System;
using System.Linq;
using System.Net;
using System.Xml.Linq;
using ST.Engines;
using ST.Engines.Interop.Patch;
using Xunit;

namespace Dalrotia.Misc.Tests
{
    public class PatchReportTests
    {
        [Fact]
        public void SerializerWritesMachinesProductsAndMissingPatchFiles()
        {
            var tests = new PatchDetectionTestResults(CollectiveTestResult.TestFailed, CollectiveTestResult.NoTestsDefined, PatchScriptStatus.NoScript, null, null,
                new[] { new FileTestResult(@"C:\Windows\x.dll", new Version(6, 1, 2, 3), new Version(6, 1, 0, 0), default(FileTestAction), default(PatchFileError)) });
            var patch = new ReportablePatch("MS20-001", InstallState.Missing, null, false, tests, "KB1", new PatchSpecifier(Guid.NewGuid(), false, 0), "Q1", false, 0, false,
                SeverityLevel.Critical, new RegistryIndicator[0], new RegistryIndicator[0]);
            var product = new ProductResult(new ReportableServicePack[0], true, 1, "SP1", Guid.NewGuid(), 1, 42, Guid.NewGuid(), true, false, false, null, Guid.Empty,
                new[] { patch }, new ReportablePatch[0], "Windows", 0x409);
            var machines = new[]
            {
                new MachineResult("PC1", IPAddress.Parse("10.0.0.2"), "LAB", false, 1, 0, null, new[] { product }),
                new MachineResult("PC2", null, null, false, 0, 5, "unreachable", new ProductResult[0])
            };
            var result = new ScanResult(new CompletionToken(new byte[] { 1, 2 }), "S-1-5-18", DateTime.UtcNow, DateTime.UtcNow, new Version(9, 3), DateTime.UtcNow,
                new Version(1, 0), "LAB", "HOST", machines);

            var doc = XDocument.Load(ScanResultSerializer.ToRawFormatXmlStream(result));

            // The token's two bytes, 1 and 2, are expected as Base64 text on the root element.
            Assert.Equal("AQI=", (string)doc.Root.Attribute("CompletionToken"));
            var pcs = doc.Root.Elements("Machine").ToList();
            Assert.Equal("10.0.0.2", (string)pcs[0].Attribute("IP"));
            Assert.Equal("unreachable", (string)pcs[1].Element("NotScanned").Attribute("Reason"));
            var bulletin = pcs[0].Descendants("Bulletin").Single();
            // SeverityLevel.Critical is expected to be written as the string "1".
            Assert.Equal(("MS20-001", "Missing", "1"), ((string)bulletin.Attribute("ID"), (string)bulletin.Attribute("InstallState"), (string)bulletin.Attribute("Severity")));
            Assert.Equal("6.1.2.3", (string)bulletin.Attribute("VersionNeeded"));
        }
    }
}

namespace Dalrotia.Misc.Tests
{
    using System.Runtime.InteropServices;

    public class PatchScannerTests
    {
        [Fact]
        public void ScanStartReachesTheEnginesExportAndReportsItsAbsenceAsAScannerError()
        {
            // Creation is expected to fail as if loading the native library threw
            // DllNotFoundException. The message is fixed, and ResultCode carries the HRESULT that
            // Marshal gives for that exception.
            var error = Assert.Throws<ScannerException>(() => PatchScannerNativeWrapper.CreatePatchScannerNativeWrapper(new ScanInitParameters { STPatchCatalogPath = "/tmp/catalog.cab" }));
            Assert.Equal("Could not create the native scan engine", error.Message);
            Assert.Equal(Marshal.GetHRForException(new DllNotFoundException()), error.ResultCode);
        }
    }
}
