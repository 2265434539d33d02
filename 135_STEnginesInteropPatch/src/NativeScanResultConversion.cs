// Turns the scan result as the engine writes it (ST_ScanResult and the structs it points to) into the managed
// ScanResult; the wrapper calls ToScanResult and the first commit holds no conversion.
using System;
using System.Collections.Generic;
using System.Net;
using System.Runtime.InteropServices;

namespace ST.Engines.Interop.Patch
{
    /// <summary>
    /// Each managed object is built field by field from its native struct. Strings, blobs, versions
    /// and array elements are copied into managed memory as they are read.
    /// </summary>
    internal static unsafe class NativeScanResultConversion
    {
        /// <summary>
        /// Converts the top-level result and descends through machines, products, service packs,
        /// patches and test results, with Items doing each list.
        /// </summary>
        internal static ScanResult ToScanResult(this ST_ScanResult r) =>
            new ScanResult(new CompletionToken(Bytes(r.CompletionToken)), Text(r.ScanClientSecurityIdentifier), Time(r.ScanStartDateTimeUtc),
                Time(r.ScanEndDateTimeUtc), Version(r.ScannerVersion), Time(r.ContentRevisionDateTimeUtc), Version(r.ContentVersion),
                Text(r.ScanHostDomainName), Text(r.ScanHostMachineName), Items(r.ScannedMachineResults, ToMachineResult));

        static MachineResult ToMachineResult(ST_MachineResult m)
        {
            var ip = Bytes(m.IPAddress);
            // An address blob of 4 bytes becomes IPv4 and one of 16 bytes IPv6. Any other length,
            // empty included, gives null rather than letting IPAddress throw.
            return new MachineResult(Text(m.Name), ip.Length == 4 || ip.Length == 16 ? new IPAddress(ip) : null, Text(m.DomainName), m.IsServer != 0,
                m.MachineType, m.ScanResultCode, Text(m.ScanResultNote), Items(m.ProductResults, ToProductResult));
        }

        /// <summary>
        /// Native flags are integers in which any nonzero value means true; ids, ordinals and the
        /// region are cast to the managed types.
        /// </summary>
        static ProductResult ToProductResult(ST_ProductResult p) =>
            new ProductResult(Items(p.ApplicableServicePacks, ToServicePack), p.IsDetectedServicePackLatest != 0, (int)p.CategoryId, Text(p.DetectedServicePackName),
                p.DetectedServicePackUid, (int)p.DetectedSPOrdinal, (int)p.Id, p.Uid, p.IsOperatingSystem != 0, p.IgnoreThisProduct != 0, p.IsCustomProduct != 0,
                Text(p.InstanceName), p.LatestServicePackUid, Items(p.MissingPatches, ToPatch), Items(p.NotMissingAndInstalledPatches, ToPatch),
                Text(p.ProductName), (short)p.ProductRegion);

        static ReportableServicePack ToServicePack(ST_ReportableServicePack s) =>
            new ReportableServicePack(ToSpecifier(s.PatchSpecifier), Text(s.ServicePackName), s.ServicePackOrdinal);

        static ReportablePatch ToPatch(ST_ReportablePatch p)
        {
            var t = p.PatchDetectionTestResults;
            // Native codes are cast straight to the managed enums, so a code with no named member
            // passes through as a plain number.
            var tests = new PatchDetectionTestResults((CollectiveTestResult)t.SummaryFileTestsResult, (CollectiveTestResult)t.SummaryRegistryTestsResult,
                (PatchScriptStatus)t.ScriptTestResult, Text(t.ScriptTestNote), Text(t.RegistryTestNote),
                Items(t.FileTestResults, f => new FileTestResult(Text(f.PatchFilePath), Version(f.PatchFileVersionNeeded), Version(f.PatchFileVersionFound),
                    (FileTestAction)f.FileTestAction, (PatchFileError)f.PatchFileError)));
            return new ReportablePatch(Text(p.BulletinName), (InstallState)p.InstallStateDesc.InstallState, Text(p.InstallStateDesc.InstallStateNote), p.IsCustomPatch != 0,
                tests, Text(p.PatchName), ToSpecifier(p.PatchSpecifier), Text(p.QNumber), p.IsRescanItem != 0, p.DeployId, p.IsReplacedByAnotherPatch != 0,
                (SeverityLevel)p.Severity, Items(p.CalvavexPatchRegistryIndicator, ToIndicator), Items(p.SystemPatchRegistryIndicator, ToIndicator));
        }

        static RegistryIndicator ToIndicator(ST_RegistryIndicator i) => new RegistryIndicator(Text(i.InstallDate), Text(i.InstalledBy));

        static PatchSpecifier ToSpecifier(ST_PatchSpecifier s) => new PatchSpecifier(s.PatchId, s.IsServicePack != 0, s.Region);

        static List<TResult> Items<TNative, TResult>(NativeArray<TNative> array, Func<TNative, TResult> convert) where TNative : struct
        {
            var result = new List<TResult>((int)array.Count);
            // Elements are read at a stride of TNative's marshalled size. With a 24-byte struct,
            // element 2 starts 48 bytes past Items.
            var size = Marshal.SizeOf(typeof(TNative));
            for (var i = 0; i < array.Count; i++)
                result.Add(convert((TNative)Marshal.PtrToStructure(array.Items + i * size, typeof(TNative))));
            return result;
        }

        static byte[] Bytes(NativeBlob blob)
        {
            var bytes = new byte[blob.Size];
            // A zero size skips the copy, so an empty blob never touches its data pointer.
            if (blob.Size > 0) Marshal.Copy(blob.Data, bytes, 0, bytes.Length);
            return bytes;
        }

        /// <summary>
        /// A null pointer stays null; otherwise characters are read up to the terminating null
        /// character.
        /// </summary>
        static string Text(char* text) => text == null ? null : new string(text);

        /// <summary>
        /// Values are FILETIME counts in UTC, and a negative one makes FromFileTimeUtc throw.
        /// </summary>
        static DateTime Time(long fileTimeUtc) => DateTime.FromFileTimeUtc(fileTimeUtc);

        /// <summary>
        /// This constructor needs all four parts, and it throws if any part is negative.
        /// </summary>
        static Version Version(NativeVersion v) => new Version(v.Major, v.Minor, v.Build, v.Revision);
    }
}
