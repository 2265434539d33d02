/*
 * Checks that a file, or the executable of a running process, has a valid Authenticode signature
 * from an accepted signer. The constructor resolves WinVerifyTrust from the system wintrust.dll
 * once. VerifySignature skips the check entirely when the running assembly itself has no
 * certificate. Otherwise CheckTrustworthySignature asks WinTrust, first offline and then online,
 * then reads the signer certificate and matches its subject common name against the supplied list.
 * The running assembly's signed state and public key are worked out lazily and cached per
 * instance, and each kind of failure maps to its own AuthenticodeError.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;

namespace Dalrotia.Spotlight.Bootstrapper.Engine.CertificateTools
{
    internal class AuthenticodeVerifier : IAuthenticodeVerifier
    {
        /// <summary>
        /// Path of the assembly whose own certificate decides whether checks are enforced; the
        /// parameterless constructor uses the running assembly's location.
        /// </summary>
        private readonly string _executingAssemblyLocation;
        /// <summary>
        /// Null when wintrust.dll or its WinVerifyTrust export could not be loaded; every check
        /// then ends with ErrorCannotLoadWinTrust.
        /// </summary>
        private readonly WinVerifyTrustDelegate _winVerifyTrustDelegate;

        /// <summary>
        /// Lazy cache of whether the running assembly has a certificate; null means not yet
        /// determined, so that file is read at most once per instance.
        /// </summary>
        private bool? _executingAssemblySigned;
        private string _executingAssemblyPublicKey;

        public AuthenticodeVerifier()
            : this(Assembly.GetExecutingAssembly().Location)
        {
        }

        public AuthenticodeVerifier(string executingAssemblyLocation)
        {
            _executingAssemblyLocation = executingAssemblyLocation;
            _winVerifyTrustDelegate = LoadVerifyTrustDelegate();
        }

        public AuthenticodeVerificationResult VerifySignature(
            string file,
            IEnumerable<string> validCommonNames)
        {
            // Without WinTrust nothing can be verified: the unsigned-build shortcut does not apply and the check refuses below.
            if (_winVerifyTrustDelegate != null && !IsExecutingAssemblySigned())
            {
                // An unsigned running assembly makes every file report Success without the file
                // being opened.
                return new AuthenticodeVerificationResult(AuthenticodeError.Success);
            }

            return CheckTrustworthySignature(file, validCommonNames);
        }

        public AuthenticodeVerificationResult VerifySignature(
            Process process,
            IEnumerable<string> validCommonNames)
        {
            // Any failure while reading the image path, such as an inaccessible or exited process,
            // becomes ErrorCannotReadExecutablePath instead of an exception.
            if (!TryGetExecutablePath(process, out string executablePath))
            {
                return new AuthenticodeVerificationResult(AuthenticodeError.ErrorCannotReadExecutablePath);
            }

            return VerifySignature(executablePath, validCommonNames);
        }

        internal static X509Certificate GetCertificate(string file)
        {
            try
            {
                // Reads the signer certificate embedded in a signed file; a file without one
                // throws CryptographicException, which becomes null so callers treat the file as
                // unsigned.
                return X509Certificate.CreateFromCertFile(file);
            }
            catch (CryptographicException)
            {
                return null;
            }
        }

        internal AuthenticodeVerificationResult CheckTrustworthySignature(
            string file,
            IEnumerable<string> validCommonNames)
        {
            if (_winVerifyTrustDelegate == null)
            {
                return new AuthenticodeVerificationResult(AuthenticodeError.ErrorCannotLoadWinTrust);
            }

            // Tries an offline check first and falls back to an online one only if that fails;
            // when both fail, the reported codes come from the online attempt, because the second
            // call overwrites the out values.
            if (!IsSignatureValid(file, out uint trustCheckResult, out int lastWin32Error, preventOnlineCheck: true)
                && !IsSignatureValid(file, out trustCheckResult, out lastWin32Error, preventOnlineCheck: false))
            {
                return new AuthenticodeVerificationResult(AuthenticodeError.ErrorNotValidSignature)
                {
                    LastWin32Error = lastWin32Error,
                    TrustCheckResult = trustCheckResult
                };
            }

            // WinTrust only vouches for the signature itself; the signer's identity is checked
            // separately below, using the certificate loaded from the same file.
            X509Certificate2 certificateFromFile = GetCertificateFromFile(file);

            if (certificateFromFile == null)
            {
                return new AuthenticodeVerificationResult(AuthenticodeError.ErrorEmptySignature);
            }

            if (!IsKnownCommonName(certificateFromFile, validCommonNames))
            {
                // The certificate is attached only here, so a caller can see which unexpected
                // signer was found; the success result carries none.
                return new AuthenticodeVerificationResult(AuthenticodeError.ErrorUnknownSignature, certificateFromFile);
            }

            return new AuthenticodeVerificationResult(AuthenticodeError.Success);
        }

        private static bool TryGetExecutablePath(Process process, out string executablePath)
        {
            // Catches every exception, because reading Process.Handle or the native query can fail
            // in several ways for a process that cannot be opened.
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

        private static string GetExecutablePath(Process process)
        {
            // Starts at 260 characters and doubles on ERROR_INSUFFICIENT_BUFFER, e.g. 260, 520,
            // 1040, until the path fits; any other Win32 error is rethrown.
            int capacity = 260;
            var builder = new StringBuilder();

            while (true)
            {
                builder.Capacity = capacity;

                try
                {
                    // On success the native call overwrites capacity with the number of characters
                    // written, without the terminator, so the substring below is exactly the path.
                    NativeMethods.QueryFullProcessImageName(process, 0, builder, ref capacity);

                    return builder.ToString(0, capacity);
                }
                catch (System.ComponentModel.Win32Exception ex)
                {
                    if (ex.NativeErrorCode == NativeMethods.ERROR_INSUFFICIENT_BUFFER)
                    {
                        capacity *= 2;
                        continue;
                    }

                    throw;
                }
            }
        }

        private static bool IsKnownCommonName(X509Certificate2 certificate, IEnumerable<string> validCommonNames)
        {
            // SimpleName gives the subject's common name when present; the comparison below uses
            // string ==, so it is exact, ordinal and case-sensitive.
            string commonName = certificate.GetNameInfo(X509NameType.SimpleName, forIssuer: false);

            // A null list accepts no signer rather than every signer.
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
                // Same null-on-CryptographicException rule as GetCertificate, but the
                // X509Certificate2 type is needed here for GetNameInfo.
                return new X509Certificate2(file);
            }
            catch (CryptographicException)
            {
                return null;
            }
        }

        private bool IsExecutingAssemblySigned()
        {
            if (_executingAssemblySigned == null)
            {
                _executingAssemblySigned = GetExecutingAssemblyCertificatePublicKey() != null;
            }

            return _executingAssemblySigned.Value;
        }

        private bool IsSignatureValid(
            string file,
            out uint trustCheckResult,
            out int lastWin32Error,
            bool preventOnlineCheck = false)
        {
            trustCheckResult = WinVerifyTrustNativeMethods.WinVerifyTrust(
                file, _winVerifyTrustDelegate, out lastWin32Error, preventOnlineCheck);

            // CERT_E_EXPIRED is accepted as well as zero, so a signature whose certificate has
            // expired still passes; any other result is a failure.
            return trustCheckResult == 0 ||
                trustCheckResult == NativeMethods.CERT_E_EXPIRED;
        }

        private WinVerifyTrustDelegate LoadVerifyTrustDelegate()
        {
            // Building the full path from the system directory makes LoadLibraryEx load the copy
            // there instead of searching other folders.
            string wintrustPath = Path.Combine(Environment.SystemDirectory, "wintrust.dll");
            IntPtr hWintrust;
            try { hWintrust = NativeMethods.LoadLibraryEx(wintrustPath, IntPtr.Zero, 0); }
            catch (DllNotFoundException) { return null; } // no kernel32 (Mono on Linux): WinTrust is not loaded
            // A zero handle means the library could not be loaded; returning null makes the
            // verifier report ErrorCannotLoadWinTrust.
            if (hWintrust == IntPtr.Zero)
            {
                return null;
            }

            IntPtr ptr = NativeMethods.GetProcAddress(hWintrust, "WinVerifyTrust");
            if (ptr == IntPtr.Zero)
            {
                return null;
            }

            // Wraps the native export in a managed delegate that WinVerifyTrustNativeMethods
            // invokes for each check.
            object win32Delegate = Marshal.GetDelegateForFunctionPointer(ptr, typeof(WinVerifyTrustDelegate));

            return (WinVerifyTrustDelegate)win32Delegate;
        }

        private string GetExecutingAssemblyCertificatePublicKey()
        {
            // Only a non-null key is cached; an unsigned assembly returns null each time, but
            // IsExecutingAssemblySigned caches that outcome, so the file is not read again.
            if (_executingAssemblyPublicKey == null)
            {
                X509Certificate certificateFromAssemblyPath = GetCertificate(_executingAssemblyLocation);

                if (certificateFromAssemblyPath == null)
                {
                    return null;
                }

                _executingAssemblyPublicKey = certificateFromAssemblyPath.GetPublicKeyString();
            }

            return _executingAssemblyPublicKey;
        }

        private static class NativeMethods
        {
            /// <summary>
            /// Win32 code reported when the supplied buffer is too small for the image path.
            /// </summary>
            public const int ERROR_INSUFFICIENT_BUFFER = 122;

            /// <summary>
            /// WinTrust result for an expired signing certificate, accepted by IsSignatureValid.
            /// </summary>
            public const uint CERT_E_EXPIRED = 0x800B0101;

            [DllImport("kernel32", CharSet = CharSet.Unicode, SetLastError = true)]
            public static extern IntPtr LoadLibraryEx(string lpFileName, IntPtr hReservedNull, uint dwFlags);

            [DllImport("kernel32", CharSet = CharSet.Ansi, ExactSpelling = true, SetLastError = true, BestFitMapping = false, ThrowOnUnmappableChar = true)]
            public static extern IntPtr GetProcAddress(
                IntPtr hModule,
                [MarshalAs(UnmanagedType.LPStr)] string procName);

            [DllImport("kernel32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
            private static extern bool QueryFullProcessImageName(
                [In] IntPtr hProcess,
                [In] int dwFlags,
                [Out] StringBuilder lpExeName,
                ref int lpdwSize);

            /// <summary>
            /// Turns a false return into a Win32Exception; SetLastError on the import lets that
            /// exception pick up the native error code that GetExecutablePath inspects.
            /// </summary>
            public static void QueryFullProcessImageName(Process process,
                                                         int flags,
                                                         StringBuilder exeName,
                                                         ref int size)
            {
                if (!QueryFullProcessImageName(process.Handle, flags, exeName, ref size))
                {
                    throw new System.ComponentModel.Win32Exception();
                }
            }
        }
    }
}
