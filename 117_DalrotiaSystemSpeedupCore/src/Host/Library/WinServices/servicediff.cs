/*
 * Holds a service's state before and after a change; GetOldState returns the earlier start type
 * and status, under the same name, as a separate ServiceBase for restore data.
 */
using System.ServiceProcess;

namespace Dalrotia.SystemSpeedup.Core.Host.Library.WinServices
{
    class ServiceDiff : ServiceBase, IServiceDiff
    {
        public ServiceControllerStatus OldStatus { get; set; }
        public ServiceStartupType OldStartType { get; set; }
		
		public IServiceBase GetOldState()
		{
			ServiceBase r = new Dalrotia.SystemSpeedup.Core.Host.Library.WinServices.ServiceBase();
			r.Name = this.Name;
			r.Status = this.OldStatus;
			r.StartType = this.OldStartType;
			return r;
		}
    }
}
