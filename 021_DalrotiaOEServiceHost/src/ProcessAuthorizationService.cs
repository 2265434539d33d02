namespace Dalrotia.OE.ServiceHost
{
    using System;
    using System.Diagnostics;
    using System.Diagnostics.CodeAnalysis;
    using System.ComponentModel.Composition;

    using Dalrotia.OE.CertificateTools;
    using Dalrotia.OE.WinCore;

    [Export(typeof(IProcessAuthorizationService))]
    public class ProcessAuthorizationService : IProcessAuthorizationService
    {
        private readonly IControlledSystrayProcesses controlledSystrayProcesses;
        private readonly IAuthenticodeVerifier authenticodeVerifier;

        [ImportingConstructor]
        public ProcessAuthorizationService(IControlledSystrayProcesses controlledSystrayProcesses)
            : this(controlledSystrayProcesses, new AuthenticodeVerifier())
        {
        }

        internal ProcessAuthorizationService(
            IControlledSystrayProcesses controlledSystrayProcesses,
            IAuthenticodeVerifier authenticodeVerifier)
        {
            this.controlledSystrayProcesses = controlledSystrayProcesses;
            this.authenticodeVerifier = authenticodeVerifier;
        }

        /// <summary>
        /// Authorized when the caller is this service, a tracked systray process, or a child of one
        /// whose executable carries a valid Dalrotia signature. The signature check runs only after
        /// the parent check passes, because it is the more costly step.
        /// </summary>
        public bool IsProcessAuthorized(int processId)
        {
            return this.IsOwnProcess(processId) || this.IsControlledProcess(processId)
                   || (this.WasStartedByControlledProcess(processId) && this.IsValidDalrotiaProcess(processId));
        }

        /// <summary>
        /// Determines whether the specified process id is the process id of the own (current) process.
        /// </summary>
        /// <param name="processId">The process id.</param>
        /// <returns>
        /// <c>True</c> if the specified process id is the process id of the own (current) process; Otherwise <c>false</c>.
        /// </returns>
        [SuppressMessage("Microsoft.Security", "CA2122:DoNotIndirectlyExposeMethodsWithLinkDemands", Justification = "This call site is trusted.")]
        private bool IsOwnProcess(int processId)
        {
            return Process.GetCurrentProcess().Id == processId;
        }

        private bool IsControlledProcess(int processId)
        {
            return this.controlledSystrayProcesses.Contains(processId);
        }

        private bool WasStartedByControlledProcess(int processId)
        {
            // Only the direct parent is checked; a grandchild of a controlled process is not
            // accepted by this rule.
            return this.controlledSystrayProcesses.Contains(ProcessUtils.GetParentProcessId(processId));
        }

        private bool IsValidDalrotiaProcess(int processId)
        {
            var filename = this.GetExecutablePathByProcessId(processId);

            // If the executable path cannot be read, the process is treated as unauthorized.
            return filename != null && this.authenticodeVerifier.VerifyDalrotiaSignature(filename);
        }

        /// <summary>
        /// Gets the executable path for a requested process id.
        /// </summary>
        /// <param name="processId">The process id.</param>
        /// <returns>Executable path of the process with the specified process id or <c>null</c>,
        /// if there is no process with the specified id.</returns>
        [SuppressMessage("Microsoft.Security", "CA2122:DoNotIndirectlyExposeMethodsWithLinkDemands", Justification = "This call site is trusted.")]
        private string GetExecutablePathByProcessId(int processId)
        {
            try
            {
                var process = Process.GetProcessById(processId);
                // MainModule can throw for exited processes or ones this service cannot access;
                // any failure gives null.
                return process.MainModule.FileName;
            }
            catch (Exception)
            {
                return null;
            }
        }
    }
}
