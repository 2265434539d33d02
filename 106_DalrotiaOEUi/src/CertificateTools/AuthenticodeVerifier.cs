/*
 * Decides whether a file, or the executable of a running process, carries an acceptable
 * Authenticode signature. VerifySignature first checks whether the host assembly itself has a
 * readable certificate; if not, it reports Success without inspecting the target. Otherwise the
 * file goes through WinVerifyTrust, called through a delegate resolved once per instance from the
 * system wintrust.dll in the constructor. Its certificate is then loaded and its simple name
 * matched against the allowed names. Each failing stage maps to its own AuthenticodeError, and the
 * host-assembly answer is cached per instance.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;

namespace Dalrotia.OE.Ui.CertificateTools
{
    internal class AuthenticodeVerifier : IAuthenticodeVerifier
    {
        /// <summary>
        /// Path whose certificate decides whether verification is enforced at all; the
        /// parameterless constructor uses the executing assembly's location.
        /// </summary>
        private readonly string executingAssemblyLocation;
        /// <summary>
        /// Null when wintrust.dll or its WinVerifyTrust export could not be resolved;
        /// CheckTrustworthySignature then reports ErrorCannotLoadWinTrust.
        /// </summary>
        private readonly WinVerifyTrustDelegate winVerifyTrustDelegate;
        /// <summary>
        /// Null until IsExecutingAssemblySigned first runs; afterwards it holds that answer,
        /// including false, for the life of the instance.
        /// </summary>
        private bool? executingAssemblySigned;
        private string executingAssemblyPublicKey;

        public AuthenticodeVerifier() :
            this(Assembly.GetExecutingAssembly().Location)
        {
        }

        public AuthenticodeVerifier(string executingAssemblyLocation)
        {
            this.executingAssemblyLocation = executingAssemblyLocation;
            // Resolved eagerly in the constructor, so every later check reuses the same function
            // pointer.
            winVerifyTrustDelegate = LoadVerifyTrustDelegate();
        }

        /// <summary>
        /// When the host assembly has no readable certificate, any file passes with Success and no
        /// certificate attached; otherwise the trust, certificate and name checks decide.
        /// </summary>
        public AuthenticodeVerificationResult VerifySignature(string file, IEnumerable<string> validCommonNames)
        {
            if (!IsExecutingAssemblySigned())
            {
                return new AuthenticodeVerificationResult(AuthenticodeError.Success);
            }

            return CheckTrustworthySignature(file, validCommonNames);
        }

        public AuthenticodeVerificationResult VerifySignature(Process process, IEnumerable<string> validCommonNames)
        {
            string file;
            // Any exception while reading the path becomes ErrorCannotReadExecutablePath rather
            // than propagating.
            if (!TryGetExecutablePath(process, out file))
            {
                return new AuthenticodeVerificationResult(AuthenticodeError.ErrorCannotReadExecutablePath);
            }

            return VerifySignature(file, validCommonNames);
        }

        /// <summary>
        /// Reads a certificate from the given file and returns null instead of throwing on a
        /// CryptographicException.
        /// </summary>
        internal static X509Certificate GetCertificate(string file)
        {
            try
            {
                return X509Certificate.CreateFromCertFile(file);
            }
            catch (CryptographicException)
            {
                // thrown from API CreateFromCertFile
                return null;
            }
        }

        /// <summary>
        /// Runs the checks in order: trust, then certificate extraction, then name. A success
        /// result carries no certificate; only ErrorUnknownSignature attaches the certificate that
        /// was rejected.
        /// </summary>
        internal AuthenticodeVerificationResult CheckTrustworthySignature(string file, IEnumerable<string> validCommonNames)
        {
            if (winVerifyTrustDelegate == null)
            {
                return new AuthenticodeVerificationResult(AuthenticodeError.ErrorCannotLoadWinTrust);
            }

            uint trustCheckResult;
            int lastWin32Error;
            // Tries with preventOnlineCheck true first, and only if that fails tries again with it
            // false; short-circuit evaluation skips the second call when the first succeeds. When
            // both fail, the reported codes come from the second call, because it overwrites the
            // out values.
            if (!IsSignatureValid(file, out trustCheckResult, out lastWin32Error, true) &&
                !IsSignatureValid(file, out trustCheckResult, out lastWin32Error, false))
            {
                return new AuthenticodeVerificationResult(AuthenticodeError.ErrorNotValidSignature)
                       {
                           LastWin32Error = lastWin32Error,
                           TrustCheckResult = trustCheckResult
                       };
            }

            // Reaching here means WinVerifyTrust returned 0; a CryptographicException while
            // loading the certificate yields ErrorEmptySignature.
            X509Certificate2 certificate = GetCertificateFromFile(file);
            if (certificate == null)
            {
                return new AuthenticodeVerificationResult(AuthenticodeError.ErrorEmptySignature);
            }

            if (!IsKnownCommonName(certificate, validCommonNames))
            {
                return new AuthenticodeVerificationResult(AuthenticodeError.ErrorUnknownSignature, certificate);
            }

            return new AuthenticodeVerificationResult(AuthenticodeError.Success);
        }

        private static bool TryGetExecutablePath(Process process, out string executablePath)
        {
            try
            {
                executablePath = GetExecutablePath(process);
                return true;
            }
            catch
            {
                executablePath = null;
                return false;
            }
        }

        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Security", "CA2122:DoNotIndirectlyExposeMethodsWithLinkDemands", Justification = "This call site is trusted.")]
        private static string GetExecutablePath(Process process)
        {
            // Starts at 260 characters and doubles on each ERROR_INSUFFICIENT_BUFFER: 260, 520,
            // 1040 and so on. Any other Win32 error is rethrown and caught by
            // TryGetExecutablePath.
            int capacity = 260;
            StringBuilder builder = new StringBuilder();
            while (true)
            {
                builder.Capacity = capacity;
                try
                {
                    // On success the call rewrites capacity to the number of characters written,
                    // so ToString(0, capacity) returns exactly the path.
                    NativeMethods.QueryFullProcessImageName(process, 0, builder, ref capacity);
                    return builder.ToString(0, capacity);
                }
                catch (Win32Exception exception)
                {
                    if (exception.NativeErrorCode != NativeMethods.ERROR_INSUFFICIENT_BUFFER)
                    {
                        throw;
                    }
                }
                capacity *= 2;
            }
        }

        private static bool IsKnownCommonName(X509Certificate2 certificate, IEnumerable<string> validCommonNames)
        {
            // Compares the certificate's simple name using ordinal, case-sensitive string
            // equality; a null or empty list of names accepts no signer.
            string commonName = certificate.GetNameInfo(X509NameType.SimpleName, false);
            if (validCommonNames == null)
            {
                return false;
            }
            return validCommonNames.Any(validCommonName => commonName == validCommonName);
        }

        private static X509Certificate2 GetCertificateFromFile(string file)
        {
            try
            {
                return new X509Certificate2(file);
            }
            catch (CryptographicException)
            {
                // thrown from API X509Certificate2 constructor
                return null;
            }
        }

        /// <summary>
        /// The cached value reflects only whether a certificate could be read from the assembly
        /// file, not whether its signature validates.
        /// </summary>
        internal bool IsExecutingAssemblySigned()
        {
            if (!executingAssemblySigned.HasValue)
            {
                // GetExecutingAssemblyCertificatePublicKey is reached only from here, so the
                // certificate is read at most once per instance, even when none is found.
                executingAssemblySigned = GetExecutingAssemblyCertificatePublicKey() != null;
            }

            return executingAssemblySigned.Value;
        }

        private bool IsSignatureValid(string file, out uint trustCheckResult, out int lastWin32Error, bool preventOnlineCheck)
        {
            // Zero is the only trust result treated as valid; any nonzero value fails.
            trustCheckResult = WinVerifyTrustNativeMethods.WinVerifyTrust(file, winVerifyTrustDelegate, out lastWin32Error, preventOnlineCheck);
            return trustCheckResult == 0u;
        }

        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Security", "CA2122:DoNotIndirectlyExposeMethodsWithLinkDemands", Justification = "This call site is trusted.")]
        private WinVerifyTrustDelegate LoadVerifyTrustDelegate()
        {
            // Loads the DLL by its full path under the system directory rather than by bare name,
            // with no load flags; a failed load or a missing export yields null.
            IntPtr winTrustLibrary = NativeMethods.LoadLibraryEx(Path.Combine(Environment.SystemDirectory, "wintrust.dll"), IntPtr.Zero, 0);
            if (winTrustLibrary == IntPtr.Zero)
            {
                return null;
            }
            IntPtr winVerifyTrustPointer = NativeMethods.GetProcAddress(winTrustLibrary, "WinVerifyTrust");
            if (winVerifyTrustPointer == IntPtr.Zero)
            {
                return null;
            }
            return (WinVerifyTrustDelegate)Marshal.GetDelegateForFunctionPointer(winVerifyTrustPointer, typeof(WinVerifyTrustDelegate));
        }

        private string GetExecutingAssemblyCertificatePublicKey()
        {
            if (executingAssemblyPublicKey == null)
            {
                X509Certificate certificate = GetCertificate(executingAssemblyLocation);
                if (certificate == null)
                {
                    return null;
                }
                executingAssemblyPublicKey = certificate.GetPublicKeyString();
            }
            return executingAssemblyPublicKey;
        }

        private static class NativeMethods
        {
            /// <summary>
            /// Win32 error 122, raised when the supplied buffer is too small for the result.
            /// </summary>
            public const int ERROR_INSUFFICIENT_BUFFER = 0x7a;

            [DllImport("kernel32.dll", EntryPoint = "QueryFullProcessImageName", CharSet = CharSet.Unicode, SetLastError = true)]
            private static extern bool QueryFullProcessImageName([In] IntPtr hProcess, [In] int dwFlags, [Out] StringBuilder lpExeName, ref int lpdwSize);

            [DllImport("kernel32", CharSet = CharSet.Unicode, SetLastError = true)]
            public static extern IntPtr LoadLibraryEx(string lpFileName, IntPtr hReservedNull, uint dwFlags); 

            /// <summary>
            /// DLL export names are ANSI strings, so the name is marshalled as LPStr with best-fit
            /// mapping off.
            /// </summary>
            [DllImport("kernel32", CharSet = CharSet.Ansi, ExactSpelling = true, SetLastError = true, BestFitMapping = false, ThrowOnUnmappableChar = true)]
            public static extern IntPtr GetProcAddress(IntPtr hModule, [MarshalAs(UnmanagedType.LPStr)] string procName);

            [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Security", "CA2122:DoNotIndirectlyExposeMethodsWithLinkDemands", Justification = "This call site is trusted.")]
            public static void QueryFullProcessImageName(Process process, int flags, StringBuilder exeName, ref int size)
            {
                // Win32Exception built with no arguments takes the last Win32 error, which
                // SetLastError = true preserves for this P/Invoke, so GetExecutablePath can read
                // NativeErrorCode.
                if (!QueryFullProcessImageName(process.Handle, flags, exeName, ref size))
                {
                    throw new Win32Exception();
                }
            }
        }
    }
}
