using System;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

namespace Dalrotia.Optimizer.Common.Tools.FileAuthentication
{
    /// <summary>
    /// Loader verifier for Main assembly, for the assembly referenced here and those referenced in the App.config
    /// <remarks>
    /// The verifier is specific for the Dalrotia assemblies.
    /// Although made generic, for support compatibility reasons, it hasn't evolved to support all the cases and arguments,
    /// in order to keep the API backwards compatible.
    /// </remarks>
    /// </summary>
    public static class StartupAssemblyLoadVerifier
    {
        /// <summary>
        /// The common name which has to be in the subject name of the expected certificate.
        /// </summary>
        private const string SubjectCn = @"CN=Dalrotia Operations GmbH";
        /// <summary>
        /// The organization which has to be in the subject name of the expected certificate.
        /// </summary>
        private const string SubjectO = @"O=Dalrotia Operations GmbH";


        /// <summary>
        /// Returns the full path for the specified assembly name, in the application's base directory
        /// </summary>
        private static string GetFullAssemblyFileName(string assemblyName)
        {
            return Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) ?? string.Empty,
                assemblyName);
        }

        /// <summary>
        /// Retrieves a digital certificate from a signed file.
        /// </summary>
        private static X509Certificate GetAssemblyCertificate(string fileName)
        {
            try
            {
                return X509Certificate.CreateFromSignedFile(fileName);
            }
            catch (CryptographicException)
            {
                return null;
            }
        }

        [StructLayout(LayoutKind.Sequential)]
        private struct WinTrustFileInfo
        {
            public int StructSize;
            public IntPtr FilePath;
            public IntPtr File;
            public IntPtr KnownSubject;
        }

        [StructLayout(LayoutKind.Sequential)]
        private struct WinTrustData
        {
            public int StructSize;
            public IntPtr PolicyCallbackData;
            public IntPtr SipClientData;
            public int UiChoice;
            public int RevocationChecks;
            public int UnionChoice;
            public IntPtr FileInfo;
            public int StateAction;
            public IntPtr StateData;
            public IntPtr UrlReference;
            public int ProvFlags;
            public int UiContext;
        }

        [DllImport("wintrust.dll", CharSet = CharSet.Unicode)]
        private static extern int WinVerifyTrust(IntPtr hwnd, [MarshalAs(UnmanagedType.LPStruct)] Guid actionId, ref WinTrustData data);

        /// <summary>
        /// Checks that the file's contents match the hash in its embedded signature.
        /// </summary>
        private static bool IsFileSignatureValid(string fileName)
        {
            var fileInfo = new WinTrustFileInfo
            {
                StructSize = Marshal.SizeOf(typeof(WinTrustFileInfo)),
                FilePath = Marshal.StringToHGlobalUni(fileName)
            };
            var fileInfoPtr = Marshal.AllocHGlobal(fileInfo.StructSize);
            try
            {
                Marshal.StructureToPtr(fileInfo, fileInfoPtr, false);
                var data = new WinTrustData
                {
                    StructSize = Marshal.SizeOf(typeof(WinTrustData)),
                    UiChoice = 2, // no UI
                    RevocationChecks = 0,
                    UnionChoice = 1, // file
                    FileInfo = fileInfoPtr,
                    ProvFlags = 0x200 // hash only; the chain is checked separately
                };
                return WinVerifyTrust(IntPtr.Zero, new Guid("00AAC56B-CD44-11d0-8CC2-00C04FC295EE"), ref data) == 0;
            }
            finally
            {
                Marshal.FreeHGlobal(fileInfoPtr);
                Marshal.FreeHGlobal(fileInfo.FilePath);
            }
        }

        /// <summary>
        /// Checks that the signing certificate chains up to a trusted root and is valid for code signing.
        /// </summary>
        private static bool IsCertificateChainValid(X509Certificate cert)
        {
            try
            {
                using (var cert2 = new X509Certificate2(cert))
                using (var chain = new X509Chain())
                {
                    chain.ChainPolicy.RevocationMode = X509RevocationMode.Online;
                    chain.ChainPolicy.VerificationFlags = X509VerificationFlags.IgnoreNotTimeValid |
                                                          X509VerificationFlags.IgnoreEndRevocationUnknown |
                                                          X509VerificationFlags.IgnoreCertificateAuthorityRevocationUnknown;
                    chain.ChainPolicy.ApplicationPolicy.Add(new Oid("1.3.6.1.5.5.7.3.3"));
                    return chain.Build(cert2);
                }
            }
            catch (CryptographicException)
            {
                return false;
            }
        }

        /// <summary>
        /// Verify Common Tools assembly load
        /// </summary>
        public static bool VerifyCommonTools()
        {
            return VerifyAssembly("Dalrotia.Optimizer.Common.Tools.dll");
        }

        /// <summary>
        /// Verify assembly load based on signing certificates
        /// </summary>
        public static bool VerifyAssembly(string assemblyName)
        {
            var cert = GetAssemblyCertificate(GetFullAssemblyFileName(assemblyName));
            if (cert == null) return false;
            if (!IsFileSignatureValid(GetFullAssemblyFileName(assemblyName))) return false;
            if (!IsCertificateChainValid(cert)) return false;


            var fields = cert.Subject.ToLowerInvariant().Split(new[] { ", " }, StringSplitOptions.None);
            return Array.IndexOf(fields, SubjectCn.ToLowerInvariant()) >= 0 &&
                   Array.IndexOf(fields, SubjectO.ToLowerInvariant()) >= 0;
        }

    }
}
