/*
 * Immutable managed results of a patch scan sit beside the sequential, 8-byte-packed structs the
 * engine writes its results in. MachineResult holds one machine and its products,
 * PatchDetectionTestResults holds the file, registry and script verdicts, and FileTestResult holds
 * one file's check. The constructors are internal, so only this assembly, and the test assembly
 * granted internal access, can build them. The native structs must match the engine's layout field
 * for field, because changing a field's order or type shifts every later offset.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Runtime.InteropServices;

namespace ST.Engines.Interop.Patch
{
    /// <summary>One scanned machine and the products found on it.</summary>
    public sealed class MachineResult
    {
        internal MachineResult(string name, IPAddress ipAddress, string domainName, bool isServer, uint machineType, uint scanResultCode, string scanResultNote, IReadOnlyCollection<ProductResult> productsResult)
        {
            Name = name;
            // A null address becomes IPAddress.None, so IPAddress is never null; every other
            // reference is stored exactly as passed and may be null.
            IPAddress = ipAddress ?? IPAddress.None;
            DomainName = domainName;
            IsServer = isServer;
            MachineType = machineType;
            ScanResultCode = scanResultCode;
            ScanResultNote = scanResultNote;
            // The caller's collection is kept by reference, not copied.
            ProductsResult = productsResult;
        }

        public string Name { get; }
        public IPAddress IPAddress { get; }
        public string DomainName { get; }
        public bool IsServer { get; }
        public uint MachineType { get; }
        /// <summary>0 when the machine was scanned; otherwise ScanResultNote tells why not.</summary>
        public uint ScanResultCode { get; }
        public string ScanResultNote { get; }
        public IReadOnlyCollection<ProductResult> ProductsResult { get; }
    }

    /// <summary>How the file, registry and script tests decided whether a patch is missing.</summary>
    public sealed class PatchDetectionTestResults
    {
        internal PatchDetectionTestResults(CollectiveTestResult summaryFileTestsResult, CollectiveTestResult summaryRegistryTestsResult, PatchScriptStatus scriptTestResult, string scriptTestNote, string registryTestNote, IReadOnlyList<FileTestResult> fileTestResults)
        {
            SummaryFileTestsResult = summaryFileTestsResult;
            SummaryRegistryTestsResult = summaryRegistryTestsResult;
            ScriptTestResult = scriptTestResult;
            ScriptTestNote = scriptTestNote;
            RegistryTestNote = registryTestNote;
            FileTestResults = fileTestResults;
        }

        public CollectiveTestResult SummaryFileTestsResult { get; }
        public CollectiveTestResult SummaryRegistryTestsResult { get; }
        public PatchScriptStatus ScriptTestResult { get; }
        public string ScriptTestNote { get; }
        public string RegistryTestNote { get; }
        public IReadOnlyList<FileTestResult> FileTestResults { get; }
    }

    /// <summary>
    /// One checked file: the version needed, the version found, and what the test did or what went
    /// wrong.
    /// </summary>
    public sealed class FileTestResult
    {
        internal FileTestResult(string patchFilePath, Version patchFileVersionNeeded, Version patchFileVersionFound, FileTestAction fileTestAction, PatchFileError patchFileError)
        {
            PatchFilePath = patchFilePath;
            PatchFileVersionNeeded = patchFileVersionNeeded;
            PatchFileVersionFound = patchFileVersionFound;
            FileTestAction = fileTestAction;
            PatchFileError = patchFileError;
        }

        public string PatchFilePath { get; }
        public Version PatchFileVersionNeeded { get; }
        public Version PatchFileVersionFound { get; }
        public FileTestAction FileTestAction { get; }
        public PatchFileError PatchFileError { get; }
    }

    // Native forms of the results as the engine writes them (fields follow the managed results).

    [StructLayout(LayoutKind.Sequential, Pack = 8)]
    internal struct NativeArray<T> where T : struct
    {
        /// <summary>
        /// Count elements follow at Items. T is not used by any field; it only records the element
        /// type for readers of the struct.
        /// </summary>
        internal uint Count;
        internal IntPtr Items;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 8)]
    internal struct NativeBlob
    {
        /// <summary>
        /// Size bytes start at Data; the struct owns nothing and frees nothing.
        /// </summary>
        internal uint Size;
        internal IntPtr Data;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 8)]
    internal struct NativeVersion
    {
        /// <summary>
        /// Four 16-bit parts, 8 bytes in all.
        /// </summary>
        internal ushort Major;
        internal ushort Minor;
        internal ushort Build;
        internal ushort Revision;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 8)]
    internal struct ST_PatchSpecifier
    {
        internal Guid PatchId;
        /// <summary>
        /// Two bytes, not a managed bool, so the layout keeps the engine's 16-bit width.
        /// </summary>
        internal short IsServicePack;
        internal ushort Region;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 8, CharSet = CharSet.Unicode)]
    internal struct ST_InstallStateDesc
    {
        internal uint InstallState;
        /// <summary>
        /// A raw pointer to UTF-16 characters (CharSet.Unicode); reading it needs unsafe code.
        /// </summary>
        unsafe internal char* InstallStateNote;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 8, CharSet = CharSet.Unicode)]
    internal struct ST_PatchDetectionTestResults
    {
        /// <summary>
        /// The three one-byte results are followed by padding, so ScriptTestNote starts on the
        /// pointer's alignment boundary.
        /// </summary>
        internal byte SummaryFileTestsResult;
        internal byte SummaryRegistryTestsResult;
        internal byte ScriptTestResult;
        unsafe internal char* ScriptTestNote;
        unsafe internal char* RegistryTestNote;
        internal NativeArray<ST_FileTestResult> FileTestResults;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 8, CharSet = CharSet.Unicode)]
    internal struct ST_ScanResult
    {
        /// <summary>
        /// A token of Size bytes held as a blob, not as a string.
        /// </summary>
        internal NativeBlob CompletionToken;
        unsafe internal char* ScanClientSecurityIdentifier;
        /// <summary>
        /// Times are raw 64-bit values; how they convert is up to the code that reads them.
        /// </summary>
        internal long ScanStartDateTimeUtc;
        internal long ScanEndDateTimeUtc;
        internal NativeVersion ScannerVersion;
        internal long ContentRevisionDateTimeUtc;
        internal NativeVersion ContentVersion;
        unsafe internal char* ScanHostDomainName;
        unsafe internal char* ScanHostMachineName;
        internal NativeArray<ST_MachineResult> ScannedMachineResults;
    }
}
