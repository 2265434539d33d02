/*
 * Treats a process as authorized when the injected provider reports its integrity level at or
 * above IntegrityLevel.High, by the enum's ordering. No other property of the process is examined.
 */
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;

namespace Dalrotia.OE.WinCore
{
    [Export(typeof(IAdminProcessAuthorizationService))]
    public class AdminProcessAuthorizationService : IAdminProcessAuthorizationService
    {
        private readonly IProcessIntegrityLevelProvider processIntegrityLevelProvider;

        [ImportingConstructor]
        public AdminProcessAuthorizationService(IProcessIntegrityLevelProvider processIntegrityLevelProvider)
        {
            this.processIntegrityLevelProvider = processIntegrityLevelProvider;
        }

        /// <summary>
        /// AuthenticodeAdminProcessAuthorizationService can receive this service as the first of
        /// its two checks, so changing the threshold here changes both services.
        /// </summary>
        public bool IsProcessAuthorized(Process process)
        {
            return IsAdminProcess(process);
        }

        [SuppressMessage("Microsoft.Security", "CA2122:DoNotIndirectlyExposeMethodsWithLinkDemands", Justification = "This call site is trusted.")]
        private bool IsAdminProcess(Process processId)
        {
            return processIntegrityLevelProvider.GetProcessIntegrityLevel(processId) >= IntegrityLevel.High;
        }
    }
}
