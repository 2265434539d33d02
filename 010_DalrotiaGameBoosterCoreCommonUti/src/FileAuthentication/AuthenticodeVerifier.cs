/*
 * Checks whether a file, or the executable of a running process, carries a valid Authenticode
 * signature from one of a given set of publisher names. VerifySignature skips all checks and
 * reports success when the executing assembly has no certificate of its own. Otherwise
 * CheckTrustworthySignature calls WinVerifyTrust through a delegate resolved once from
 * wintrust.dll, then loads the file's certificate and compares its simple name with the allowed
 * list. The result carries an AuthenticodeError code and, on some failure paths, diagnostics or
 * the rejected certificate; the executing assembly's signed state is computed lazily and cached
 * per instance.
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

namespace Dalrotia.GameBooster.Core.CommonUtils.FileAuthentication
{
    /// <summary>
    /// Outcome of one verification; only Error decides IsSuccessful, while the other properties are
    /// diagnostics filled on some failure paths.
    /// </summary>
    class AuthenticodeVerificationResult
    {
        public AuthenticodeVerificationResult(AuthenticodeError error)
        {
            this.Error = error;
        }

        /// <summary>
        /// Used when the name check fails, so callers can see which certificate was rejected.
        /// </summary>
        internal AuthenticodeVerificationResult(AuthenticodeError error, X509Certificate2 certificate)
            : this(error)
        {
            this.Certificate = certificate;
        }

        public bool IsSuccessful
        {
            get
            {
                return this.Error == AuthenticodeError.Success;
            }
        }

        internal X509Certificate2 Certificate
        {
            get;
            set;
        }

        public AuthenticodeError Error
        {
            get;
            set;
        }

        /// <summary>
        /// Raw return value of the last WinVerifyTrust attempt; set only together with
        /// ErrorNotValidSignature.
        /// </summary>
        public uint TrustCheckResult
        {
            get;
            set;
        }

        /// <summary>
        /// Last Win32 error reported by the same WinVerifyTrust attempt; set only together with
        /// ErrorNotValidSignature.
        /// </summary>
        public int LastWin32Error
        {
            get;
            set;
        }
    }

    class AuthenticodeVerifier : IAuthenticodeVerifier
    {
        /// <summary>
        /// Path whose own certificate decides whether verification is enforced at all.
        /// </summary>
        private readonly string executingAssemblyLocation;
        /// <summary>
        /// Null when wintrust.dll or its WinVerifyTrust export could not be loaded; every
        /// CheckTrustworthySignature call then fails with ErrorCannotLoadWinTrust.
        /// </summary>
        private readonly WinVerifyTrustDelegate winVerifyTrustDelegate;
        /// <summary>
        /// Cache for IsExecutingAssemblySigned; null means not yet computed.
        /// </summary>
        private bool? executingAssemblySigned;
        /// <summary>
        /// Stays null while no certificate is found; after the first call the signed flag alone
        /// prevents repeated lookups.
        /// </summary>
        private string executingAssemblyPublicKey;

        public AuthenticodeVerifier() : this(Assembly.GetExecutingAssembly().Location)
        {
        }

        /// <summary>
        /// Resolving the WinVerifyTrust entry point here means a failed load is detected once and
        /// then reported on every later check.
        /// </summary>
        public AuthenticodeVerifier(string executingAssemblyLocation)
        {
            this.executingAssemblyLocation = executingAssemblyLocation;
            this.winVerifyTrustDelegate = LoadVerifyTrustDelegate();
        }

        /// <summary>
        /// When the executing assembly is unsigned, every file is reported as Success without being
        /// inspected.
        /// </summary>
        public AuthenticodeVerificationResult VerifySignature(string file, IEnumerable<string> validCommonNames)
        {
            if (!IsExecutingAssemblySigned())
            {
                return new AuthenticodeVerificationResult(AuthenticodeError.Success);
            }

            return CheckTrustworthySignature(file, validCommonNames);
        }

        /// <summary>
        /// Resolves the process image path first; any exception while reading it becomes
        /// ErrorCannotReadExecutablePath.
        /// </summary>
        public AuthenticodeVerificationResult VerifySignature(Process process, IEnumerable<string> validCommonNames)
        {
            string executablePath;
            var result = TryGetExecutablePath(process, out executablePath);

            if (!result)
            {
                return new AuthenticodeVerificationResult(AuthenticodeError.ErrorCannotReadExecutablePath);
            }

            return VerifySignature(executablePath, validCommonNames);
        }

        /// <summary>
        /// Returns null instead of throwing when the file cannot be read as a certificate;
        /// IsExecutingAssemblySigned treats that null as unsigned.
        /// </summary>
        internal static X509Certificate GetCertificate(string file)
        {
            try
            {
                return X509Certificate.CreateFromCertFile(file);
            }
            catch (CryptographicException)
            {
                return null;
            }
        }

        /// <summary>
        /// Checks run in the order trust, certificate presence, publisher name, and the first one
        /// that fails decides the error.
        /// </summary>
        internal AuthenticodeVerificationResult CheckTrustworthySignature(string file, IEnumerable<string> validCommonNames)
        {
            if (winVerifyTrustDelegate == null)
            {
                return new AuthenticodeVerificationResult(AuthenticodeError.ErrorCannotLoadWinTrust);
            }

            uint trustCheckResult;
            int lastWin32Error;

            // WinVerifyTrust is tried first with online checks prevented and, only if that fails,
            // again with them allowed. The failure result reports the trust result and error of
            // the second call.
            if (!IsSignatureValid(file, out trustCheckResult, out lastWin32Error, true) &&
                !IsSignatureValid(file, out trustCheckResult, out lastWin32Error, false))
            {
                return new AuthenticodeVerificationResult(AuthenticodeError.ErrorNotValidSignature)
                {
                    LastWin32Error = lastWin32Error,
                    TrustCheckResult = trustCheckResult
                };
            }

            // Loads the certificate from the signed file to read its subject; a
            // CryptographicException here becomes ErrorEmptySignature.
            var certificate = GetCertificateFromFile(file);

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

        /// <summary>
        /// Turns any exception from reading the process handle or from the query into a false
        /// result.
        /// </summary>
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

        /// <summary>
        /// Grows the buffer until the full image path fits. Capacity starts at 260 characters and
        /// doubles on ERROR_INSUFFICIENT_BUFFER (260, 520, 1040, ...), while any other Win32 error
        /// is rethrown. On success the API writes the path length back into capacity, so
        /// ToString(0, capacity) returns exactly the path.
        /// </summary>
        private static string GetExecutablePath(Process process)
        {
            var capacity = 260;
            var builder = new StringBuilder();

            while (true)
            {
                builder.Capacity = capacity;

                try
                {
                    NativeMethods.QueryFullProcessImageName(process, 0, builder, ref capacity);
                    return builder.ToString(0, capacity);
                }
                catch (Win32Exception ex)
                {
                    if (ex.NativeErrorCode != NativeMethods.ERROR_INSUFFICIENT_BUFFER)
                    {
                        throw;
                    }
                }

                capacity *= 2;
            }
        }

        /// <summary>
        /// Compares the certificate's simple name ordinally and case-sensitively with each allowed
        /// name; a null or empty list rejects every certificate.
        /// </summary>
        private static bool IsKnownCommonName(X509Certificate2 certificate, IEnumerable<string> validCommonNames)
        {
            var commonName = certificate.GetNameInfo(X509NameType.SimpleName, false);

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
                return null;
            }
        }

        /// <summary>
        /// Evaluated at most once per instance; that first answer then decides every later
        /// VerifySignature call.
        /// </summary>
        private bool IsExecutingAssemblySigned()
        {
            if (!executingAssemblySigned.HasValue)
            {
                this.executingAssemblySigned = GetExecutingAssemblyCertificatePublicKey() != null;
            }

            return executingAssemblySigned.Value;
        }

        /// <summary>
        /// Accepts two trust results, so a signature whose certificate has since expired still
        /// counts as valid.
        /// </summary>
        private bool IsSignatureValid(string file, out uint trustCheckResult, out int lastWin32Error, bool preventOnlineCheck)
        {
            trustCheckResult = WinVerifyTrustNativeMethods.WinVerifyTrust(file, this.winVerifyTrustDelegate, out lastWin32Error, preventOnlineCheck);

            return trustCheckResult == 0 || // Success
                   trustCheckResult == 0x800b0101; // Certificate expired
        }

        /// <summary>
        /// Loads wintrust.dll by its full system-directory path instead of through the DLL search
        /// order; any failure returns null rather than throwing.
        /// </summary>
        private WinVerifyTrustDelegate LoadVerifyTrustDelegate()
        {
            var wintrustModuleHandle = NativeMethods.LoadLibraryEx(
                Path.Combine(Environment.SystemDirectory, "wintrust.dll"),
                IntPtr.Zero,
                0);

            if (wintrustModuleHandle == IntPtr.Zero)
            {
                return null;
            }

            var winVerifyTrustPtr = NativeMethods.GetProcAddress(wintrustModuleHandle, "WinVerifyTrust");

            if (winVerifyTrustPtr == IntPtr.Zero)
            {
                return null;
            }

            return (WinVerifyTrustDelegate)Marshal.GetDelegateForFunctionPointer(winVerifyTrustPtr, typeof(WinVerifyTrustDelegate));
        }

        /// <summary>
        /// Reads the certificate at the executing assembly's path; a null return means the assembly
        /// is treated as unsigned.
        /// </summary>
        private string GetExecutingAssemblyCertificatePublicKey()
        {
            if (executingAssemblyPublicKey == null)
            {
                var cert = GetCertificate(executingAssemblyLocation);

                if (cert == null)
                {
                    return null;
                }

                executingAssemblyPublicKey = cert.GetPublicKeyString();
            }

            return executingAssemblyPublicKey;
        }

        private static class NativeMethods
        {
            /// <summary>
            /// Win32 error code that GetExecutablePath treats as "buffer too small, retry larger".
            /// </summary>
            public const int ERROR_INSUFFICIENT_BUFFER = 122;

            [DllImport("kernel32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
            private static extern bool QueryFullProcessImageName(
                [In] IntPtr hProcess,
                [In] int dwFlags,
                [Out] StringBuilder lpExeName,
                ref int lpdwSize);

            [DllImport("kernel32", SetLastError = true, CharSet = CharSet.Unicode)]
            public static extern IntPtr LoadLibraryEx(string lpFileName, IntPtr hReservedNull, uint dwFlags);

            [DllImport("kernel32", CharSet = CharSet.Ansi, ExactSpelling = true, SetLastError = true, BestFitMapping = false, ThrowOnUnmappableChar = true)]
            public static extern IntPtr GetProcAddress(
                IntPtr hModule,
                [MarshalAs(UnmanagedType.LPStr)] string procName);

            /// <summary>
            /// Wraps the private import so that failures surface as a Win32Exception built from the
            /// last Win32 error, which SetLastError = true preserves.
            /// </summary>
            public static void QueryFullProcessImageName(Process process, int flags, StringBuilder exeName, ref int size)
            {
                if (!QueryFullProcessImageName(process.Handle, flags, exeName, ref size))
                {
                    throw new Win32Exception();
                }
            }
        }
    }
}
