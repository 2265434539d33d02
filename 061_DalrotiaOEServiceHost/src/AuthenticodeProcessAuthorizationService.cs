/*
 * Decides whether a process is authorized by combining a cheap identity check with signature
 * verification. The public parameterless constructor supplies a concrete AuthenticodeVerifier, and
 * the internal constructor allows another verifier to be injected. IsProcessAuthorized asks the
 * verifier about a process only when that process is not the current one.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;

using Dalrotia.OE.ServiceHost.CertificateTools;
using Dalrotia.OE.WinCore;
using Dalrotia.OE.WinCore.Interface;
using Dalrotia.OE.WinCore.Utility;

namespace Dalrotia.OE.ServiceHost
{
    /// <summary>
    /// A caller is authorized if it is this very process or if its Authenticode signature verifies
    /// against the known Dalrotia common names.
    /// </summary>
    [Export(typeof(IAuthenticodeProcessAuthorizationService))]
    public class AuthenticodeProcessAuthorizationService : IAuthenticodeProcessAuthorizationService
    {
        internal readonly IAuthenticodeVerifier AuthenticodeVerifier;

        public AuthenticodeProcessAuthorizationService()
            : this(new AuthenticodeVerifier())
        {
        }

        private readonly Dalrotia.OE.WinCore.Lazy<ILogger> logger =
            new Dalrotia.OE.WinCore.Lazy<ILogger>(LoggerFacade.GetCurrentClassLogger);

        internal AuthenticodeProcessAuthorizationService(IAuthenticodeVerifier authenticodeVerifier)
        {
            AuthenticodeVerifier = authenticodeVerifier;
        }

        public bool IsProcessAuthorized(Process process)
        {
            // The || short-circuits, so the current process never goes through signature
            // verification.
            return IsOwnProcess(process) || IsValidDalrotiaProcess(process);
        }

        [SuppressMessage("Microsoft.Security", "CA2122:DoNotIndirectlyExposeMethodsWithLinkDemands", Justification = "This call site is trusted.")]
        protected bool IsOwnProcess(Process process)
        {
            // Processes are compared by id only.
            return Process.GetCurrentProcess().Id == process.Id;
        }

        protected bool IsValidDalrotiaProcess(Process process)
        {
            // Only the IsSuccessful flag of the verification result is used; any other detail in
            // the result is discarded.
            return AuthenticodeVerifier.VerifySignature(process, (IEnumerable<string>)KnownCommonNames.Dalrotia).IsSuccessful;
        }

        [SuppressMessage("Microsoft.Security", "CA2122:DoNotIndirectlyExposeMethodsWithLinkDemands", Justification = "This call site is trusted.")]
        private static string GetProcessNameSafe(Process process)
        {
            try
            {
                return process.ProcessName;
            }
            catch
            {
                return "unknown";
            }
        }
    }
}
