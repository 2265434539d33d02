/*
 * Decides whether a running process is authorized to use the service. A process is allowed if it
 * is this process, if its ID is in the shared set of controlled processes, or if its parent is
 * such a process and it also passes the base class's IsValidDalrotiaProcess check. The MEF
 * constructor supplies a fresh AuthenticodeVerifier, and the internal one accepts any
 * IAuthenticodeVerifier.
 */
using Dalrotia.OE.ServiceHost.CertificateTools;

namespace Dalrotia.OE.ServiceHost
{
    using System.ComponentModel.Composition;
    using System.Diagnostics;
    using System.Diagnostics.CodeAnalysis;
    using Dalrotia.OE.WinCore;

    [Export(typeof(IControlledProcessAuthorizationService))]
    public class ControlledProcessAuthorizationService : AuthenticodeProcessAuthorizationService, IControlledProcessAuthorizationService
    {
        private readonly IControlledProcesses controlledProcesses;

        [ImportingConstructor]
        public ControlledProcessAuthorizationService(IControlledProcesses controlledProcesses)
            : this(controlledProcesses, new AuthenticodeVerifier())
        {
        }

        internal ControlledProcessAuthorizationService(IControlledProcesses controlledProcesses, IAuthenticodeVerifier authenticodeVerifier) : base(authenticodeVerifier)
        {
            this.controlledProcesses = controlledProcesses;
        }

        public bool IsProcessAuthorized(Process process)
        {
            // Evaluated left to right and stops at the first true. The parent lookup and the
            // validity check run only when the first two checks fail.
            return this.IsOwnProcess(process)
                   || this.IsControlledProcess(process)
                   || (this.WasStartedByControlledProcess(process) && this.IsValidDalrotiaProcess(process));
        }

        [SuppressMessage("Microsoft.Security", "CA2122:DoNotIndirectlyExposeMethodsWithLinkDemands", Justification = "This call site is trusted.")]
        private bool IsControlledProcess(Process process) => this.controlledProcesses.Contains(process.Id);

        [SuppressMessage("Microsoft.Security", "CA2122:DoNotIndirectlyExposeMethodsWithLinkDemands", Justification = "This call site is trusted.")]
        private bool WasStartedByControlledProcess(Process process)
        {
            // Only the direct parent counts: a process started by a child of a controlled process
            // passes only if that child is itself controlled.
            return this.controlledProcesses.Contains(ProcessUtils.GetParentProcessId(process.Id));
        }
    }
}
