/*
 * Checks the Authenticode signature of a file, or of a running process's executable, and whether
 * its signing certificate's common name is in an allowed list. For a process, the image path is
 * first resolved through QueryFullProcessImageName, and then the file path is checked. Checks run
 * only when the current assembly's own file carries a certificate; otherwise every request reports
 * success. WinVerifyTrust is called through a delegate bound once from the system directory's
 * wintrust.dll. Then the signer certificate is read from the file and its simple name is compared.
 */
using Dalrotia.OE.CertificateTools;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;

namespace Dalrotia.OE.ServiceHost.CertificateTools
{
    internal class AuthenticodeVerifier : IAuthenticodeVerifier
    {
        private readonly string executingAssemblyLocation;
        /// <summary>
        /// Null when wintrust.dll or its WinVerifyTrust export could not be loaded; every signature
        /// check then returns ErrorCannotLoadWinTrust.
        /// </summary>
        private readonly WinVerifyTrustDelegate winVerifyTrustDelegate;

        /// <summary>
        /// Null until the first verification, then caches whether the current assembly yields a
        /// certificate, so that file is inspected at most once per instance.
        /// </summary>
        private bool? executingAssemblySigned;

        private string executingAssemblyPublicKey;

        public AuthenticodeVerifier() : this(Assembly.GetExecutingAssembly().Location)
        {
        }

        public AuthenticodeVerifier(string executingAssemblyLocation)
        {
            this.executingAssemblyLocation = executingAssemblyLocation;
            // Binding happens eagerly, so a missing library appears as a null delegate instead of
            // an exception during construction.
            winVerifyTrustDelegate = LoadVerifyTrustDelegate();
        }

        private static class NativeMethods
        {
            public const int ERROR_INSUFFICIENT_BUFFER = 122;

            [DllImport("kernel32.dll", SetLastError = true, CharSet = CharSet.Unicode, EntryPoint = "QueryFullProcessImageName")]
            static extern bool QueryFullProcessImageName([In] IntPtr hProcess, [In] int dwFlags, [Out] StringBuilder lpExeName, ref int lpdwSize);

            [DllImport("kernel32", CharSet = CharSet.Unicode, SetLastError = true)]
            public static extern IntPtr LoadLibraryEx(string lpFileName, IntPtr hReservedNull, uint dwFlags);

            [DllImport("kernel32", CharSet = CharSet.Ansi, ExactSpelling = true, SetLastError = true, BestFitMapping = false, ThrowOnUnmappableChar = true)]
            public static extern IntPtr GetProcAddress(IntPtr hModule, 
                [MarshalAs(UnmanagedType.LPStr)]string procName);

            [SuppressMessage("Microsoft.Security", "CA2122:DoNotIndirectlyExposeMethodsWithLinkDemands", Justification = "This call site is trusted.")]
            public static void QueryFullProcessImageName(Process process, int flags, StringBuilder exeName, ref int size)
            {
                // Win32Exception takes the last Win32 error, which SetLastError on the import
                // preserves, so callers can inspect NativeErrorCode.
                if (!QueryFullProcessImageName(process.Handle, flags, exeName, ref size))
                {
                    throw new Win32Exception();
                }
            }
        }

        public AuthenticodeVerificationResult VerifySignature(string file, IEnumerable<string> validCommonNames)
        {
            // With an unsigned current assembly, the target file is never examined and the result
            // is Success.
            if (!IsExecutingAssemblySigned())
            {
                return new AuthenticodeVerificationResult(AuthenticodeError.Success);
            }
            return CheckTrustworthySignature(file, validCommonNames);
        }

        public AuthenticodeVerificationResult VerifySignature(Process process, IEnumerable<string> validCommonNames)
        {
            string executablePath;
            // Any exception while resolving the path becomes ErrorCannotReadExecutablePath instead
            // of propagating.
            if (!TryGetExecutablePath(process, out executablePath))
            {
                return new AuthenticodeVerificationResult(AuthenticodeError.ErrorCannotReadExecutablePath);
            }
            return VerifySignature(executablePath, validCommonNames);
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
                // The catch takes every exception type, covering both handle access and the native
                // call.
                executablePath = null;
                return false;
            }
        }

        [SuppressMessage("Microsoft.Security", "CA2122:DoNotIndirectlyExposeMethodsWithLinkDemands", Justification = "This call site is trusted.")]
        private static string GetExecutablePath(Process process)
        {
            const int ERROR_INSUFFICIENT_BUFFER = 122;
            // Starts at 260 characters and doubles on each ERROR_INSUFFICIENT_BUFFER (260, 520,
            // 1040, …) until the path fits. Any other error is rethrown.
            var capacity = 260;
            StringBuilder name = new StringBuilder();
            while (true)
            {
                name.Capacity = capacity;
                try
                {
                    NativeMethods.QueryFullProcessImageName(process, 0, name, ref capacity);
                    // On success the native call overwrites capacity with the number of characters
                    // written, so the string is cut to exactly the path length.
                    return name.ToString(0, capacity);
                }
                catch (Win32Exception ex)
                {
                    if (ex.NativeErrorCode != ERROR_INSUFFICIENT_BUFFER) throw;
                    capacity *= 2;
                }
            }
        }

        private static bool IsKnownCommonName(X509Certificate2 certificate, IEnumerable<string> validCommonNames)
        {
            // Uses the certificate's simple name. The comparison below is exact and
            // case-sensitive, and a null or empty list matches nothing.
            var commonName = certificate.GetNameInfo(X509NameType.SimpleName, false);
            if (validCommonNames == null) return false;
            return validCommonNames.Any(validCommonName => commonName == validCommonName);
        }

        internal AuthenticodeVerificationResult CheckTrustworthySignature(string file, IEnumerable<string> validCommonNames)
        {
            if (winVerifyTrustDelegate == null)
                return new AuthenticodeVerificationResult(AuthenticodeError.ErrorCannotLoadWinTrust);

            uint trustCheckResult;
            int lastWin32Error;
            // The first attempt sets preventOnlineCheck to true. Only if that fails is an
            // online-permitted check made, and a failure result carries the codes from this second
            // attempt.
            if (!IsSignatureValid(file, out trustCheckResult, out lastWin32Error, true)
                && !IsSignatureValid(file, out trustCheckResult, out lastWin32Error, false))
            {
                return new AuthenticodeVerificationResult(AuthenticodeError.ErrorNotValidSignature) { TrustCheckResult = trustCheckResult, LastWin32Error = lastWin32Error };
            }

            // A valid signature alone is not enough: the signing certificate must also be
            // extractable and carry a listed common name.
            var executableCertificate = GetCertificateFromFile(file);
            if (executableCertificate == null)
                return new AuthenticodeVerificationResult(AuthenticodeError.ErrorEmptySignature);

            if (!IsKnownCommonName(executableCertificate, validCommonNames))
            {
                // The rejected certificate is included so callers can see which signer was found.
                return new AuthenticodeVerificationResult(AuthenticodeError.ErrorUnknownSignature, executableCertificate);
            }

            return new AuthenticodeVerificationResult(AuthenticodeError.Success);
        }

        internal static X509Certificate GetCertificate(string file)
        {
            X509Certificate fileCertificate;
            try
            {
                // Reads the signer certificate from the file; a CryptographicException here yields
                // null instead of propagating.
                fileCertificate = X509Certificate.CreateFromCertFile(file);
            }
            catch (CryptographicException)
            {
                return null;
            }
            return fileCertificate;
        }

        private static X509Certificate2 GetCertificateFromFile(string file)
        {
            X509Certificate2 executableCertificate;
            try
            {
                // Builds an X509Certificate2, which provides GetNameInfo for the common-name
                // check; read failures also map to null.
                executableCertificate = new X509Certificate2(file);
            }
            catch (CryptographicException)
            {
                return null;
            }
            return executableCertificate;
        }

        private bool IsExecutingAssemblySigned()
        {
            if (!executingAssemblySigned.HasValue)
            {
                executingAssemblySigned = GetExecutingAssemblyCertificatePublicKey() != null;
            }
            return executingAssemblySigned.Value;
        }

        private bool IsSignatureValid(string file, out uint trustCheckResult, out int lastWin32Error, bool preventOnlineCheck)
        {
            trustCheckResult = WinVerifyTrustNativeMethods.WinVerifyTrust(file, winVerifyTrustDelegate, out lastWin32Error, preventOnlineCheck);
            // Besides zero, exactly one other WinVerifyTrust result is accepted as valid; every
            // other value fails the check.
            return trustCheckResult == 0u || trustCheckResult == 0x800B0101u;
        }

        [SuppressMessage("Microsoft.Security", "CA2122:DoNotIndirectlyExposeMethodsWithLinkDemands", Justification = "This call site is trusted.")]
        private WinVerifyTrustDelegate LoadVerifyTrustDelegate()
        {
            // The library is loaded by full path from the system directory with no flags, not by
            // bare name.
            var hModule = NativeMethods.LoadLibraryEx(Path.Combine(Environment.SystemDirectory, "wintrust.dll"), IntPtr.Zero, 0x00000000);
            if (hModule == IntPtr.Zero)
                return null;

            var procAddress = NativeMethods.GetProcAddress(hModule, "WinVerifyTrust");
            if (procAddress == IntPtr.Zero)
                return null;

            // The export is wrapped as a managed delegate; nothing here frees the module, so the
            // pointer stays usable for later checks.
            return (WinVerifyTrustDelegate)
                Marshal.GetDelegateForFunctionPointer(procAddress, typeof (WinVerifyTrustDelegate));
        }

        private string GetExecutingAssemblyCertificatePublicKey()
        {
            if (executingAssemblyPublicKey == null)
            {
                // When the current assembly has no certificate, null is returned without caching,
                // and IsExecutingAssemblySigned records false.
                X509Certificate fileCertificate = GetCertificate(executingAssemblyLocation);
                if (fileCertificate == null)
                {
                    return null;
                }
                executingAssemblyPublicKey = fileCertificate.GetPublicKeyString();
            }
            return executingAssemblyPublicKey;
        }
    }
}
