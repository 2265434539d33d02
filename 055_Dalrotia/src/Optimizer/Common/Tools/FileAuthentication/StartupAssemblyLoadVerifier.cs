using System;
using System.Reflection;
using System.IO;
using System.Security.Cryptography.X509Certificates;

namespace Dalrotia.Optimizer.Common.Tools.FileAuthentication
{
    /// <summary>
    /// Provides verification of assemblies when they are loaded.
    /// </summary>
    public static class StartupAssemblyLoadVerifier
    {
        /// <summary>
        /// Both values must appear in the certificate subject, ignoring case. This matches
        /// substrings and does not parse the name.
        /// </summary>
        private const string SubjectCn = "CN=Dalrotia Operations GmbH & Co. KG";
        private const string SubjectO = "O=Dalrotia Operations GmbH & Co. KG";

        private static string GetFullAssemblyFileName( string assemblyName )
        {
            // Falls back to an empty directory, so the name is resolved against the working
            // directory.
            return Path.Combine( Path.GetDirectoryName( Assembly.GetExecutingAssembly().Location ) ?? string.Empty, assemblyName );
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
            var certificate = GetAssemblyCertificate( GetFullAssemblyFileName( assemblyName ) );
            if ( certificate == null )
            {
                return false;
            }

            return certificate.Subject.ToLowerInvariant().Contains( SubjectCn.ToLowerInvariant() ) &&
                   certificate.Subject.ToLowerInvariant().Contains( SubjectO.ToLowerInvariant() );
        }
    }
}
