namespace Dalrotia.SystemSpeedup.Core.Host.Library.WinServices
{
    using System.ServiceProcess;

    /// <summary>
    /// Identical to ServiceBase with the addition of the old state
    /// </summary>
    class ServiceDiff : ServiceBase, IServiceDiff
    {
        public ServiceControllerStatus OldStatus { get; set; }
        public ServiceStartupType OldStartType { get; set; }

        /// <summary>
        /// Returns a ServiceBase object with the old states
        /// </summary>
        public IServiceBase GetOldState()
        {
            return new ServiceBase()
            {
                Name = this.Name,
                Status = this.OldStatus,
                StartType = this.OldStartType
            };
        }

    }
}
