using System;
using System.Reflection;
using System.IO;
using System.Security.Cryptography.X509Certificates;
using System.Runtime.InteropServices;

namespace Dalrotia.Optimizer.Common.Tools.FileAuthentication
{
    /// <summary>
    /// Provides verification of assemblies when they are loaded.
    /// </summary>
    public static class StartupAssemblyLoadVerifier
    {
        /// <summary>
        /// Both values must be whole fields of the certificate subject, ignoring case.
        /// </summary>
        private const string SubjectCn = "CN=Dalrotia Operations GmbH & Co. KG";
        private const string SubjectO = "O=Dalrotia Operations GmbH & Co. KG";

        private static string GetFullAssemblyFileName( string assemblyName )
        {
            // Falls back to an empty directory, so the name is resolved against the working
            // directory.
            return Path.Combine( Path.GetDirectoryName( Assembly.GetExecutingAssembly().Location ) ?? string.Empty, assemblyName );
        }

        private static readonly Guid ActionGenericVerifyV2 = new Guid( "00AAC56B-CD44-11d0-8CC2-00C04FC295EE" );

        [StructLayout( LayoutKind.Sequential, CharSet = CharSet.Unicode )]
        private struct WinTrustFileInfo
        {
            public uint StructSize;
            public string FilePath;
            public IntPtr FileHandle;
            public IntPtr KnownSubject;
        }

        [StructLayout( LayoutKind.Sequential )]
        private struct WinTrustData
        {
            public uint StructSize;
            public IntPtr PolicyCallbackData;
            public IntPtr SipClientData;
            public uint UiChoice;
            public uint RevocationChecks;
            public uint UnionChoice;
            public IntPtr FileInfo;
            public uint StateAction;
            public IntPtr StateData;
            public IntPtr UrlReference;
            public uint ProvFlags;
            public uint UiContext;
        }

        [DllImport( "wintrust.dll", CharSet = CharSet.Unicode )]
        private static extern int WinVerifyTrust( IntPtr hwnd, [MarshalAs( UnmanagedType.LPStruct )] Guid actionId, ref WinTrustData data );

        /// <summary>
        /// Checks that the file's signature is intact and chains to a trusted root.
        /// </summary>
        private static bool IsSignatureTrusted( string fileName )
        {
            var fileInfo = new WinTrustFileInfo { StructSize = (uint)Marshal.SizeOf( typeof( WinTrustFileInfo ) ), FilePath = fileName };
            var fileInfoPtr = Marshal.AllocHGlobal( Marshal.SizeOf( typeof( WinTrustFileInfo ) ) );
            Marshal.StructureToPtr( fileInfo, fileInfoPtr, false );
            try
            {
                // UI none, revocation none, file choice, no state kept.
                var data = new WinTrustData { StructSize = (uint)Marshal.SizeOf( typeof( WinTrustData ) ), UiChoice = 2, RevocationChecks = 0, UnionChoice = 1, FileInfo = fileInfoPtr };
                return WinVerifyTrust( IntPtr.Zero, ActionGenericVerifyV2, ref data ) == 0;
            }
            finally
            {
                Marshal.DestroyStructure( fileInfoPtr, typeof( WinTrustFileInfo ) );
                Marshal.FreeHGlobal( fileInfoPtr );
            }
        }

        private static X509Certificate GetAssemblyCertificate( string fileName )
        {
            try
            {
                // Reads the certificate embedded in the file. This does not verify the signature
                // chain or whether the file has been changed since signing.
                return X509Certificate.CreateFromSignedFile( fileName );
            }
            catch ( System.Security.Cryptography.CryptographicException )
            {
                // An unsigned or unreadable file gives null, and VerifyAssembly turns that into
                // false.
                return null;
            }
        }

        /// <summary>
        /// verify the common tools assembly
        /// </summary>
        /// <returns>true if the assembly passed verification, false otherwise</returns>
        public static bool VerifyCommonTools()
        {
            return VerifyAssembly( "Dalrotia.Optimizer.Common.Tools.dll" );
        }

        /// <summary>
        /// verify a well-known file name, which must be in the same directory as this dll
        /// </summary>
        /// <returns>true if the assembly passed verification, false otherwise</returns>
        public static bool VerifyAssembly( string assemblyName )
        {
            var fileName = GetFullAssemblyFileName( assemblyName );
            var certificate = GetAssemblyCertificate( fileName );
            if ( certificate == null || !IsSignatureTrusted( fileName ) )
            {
                return false;
            }

            var fields = certificate.Subject.ToLowerInvariant().Split( new[] { ", " }, StringSplitOptions.None );
            return Array.IndexOf( fields, SubjectCn.ToLowerInvariant() ) >= 0 &&
                   Array.IndexOf( fields, SubjectO.ToLowerInvariant() ) >= 0;
        }
    }
}
