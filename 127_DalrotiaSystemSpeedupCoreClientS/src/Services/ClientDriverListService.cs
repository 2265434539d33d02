using Dalrotia.SystemSpeedup.Core.Common.Library;
using Dalrotia.SystemSpeedup.Core.Services.Interface;
using System;
using System.Reflection;
using System.Threading;

namespace Dalrotia.SystemSpeedup.Core.Client.Services.Services
{
    /// <summary>
    /// Proxy for the driver list host. Queries run in the background and finish through
    /// OnFinishedQueryDrivers.
    /// </summary>
    public class ClientDriverListService : ClientBaseService, IDriverListServiceClient
    {
        protected override Type HostServiceType => typeof(IDriverListServiceHost);

        public DriverQueryResponse QueryDriverList()
        {
            var method = MethodBase.GetCurrentMethod();
            TaskFactory.Start(method.Name, () =>
            {
                // A refused or failed start request ends the query at once with its answer, rather
                // than polling for a list the host may never mark Ready.
                var start = SendRequest<DriverQueryResponse>(method);

                var driverList = new DriverListResponse { Ready = false, Response = start.Response };
                // After a started query, polls every 250 ms until the host marks the list Ready.
                while (driverList.Ready == false && start.Response == EResponse.Ok)
                {
                    Thread.Sleep(250);
                    driverList = GetDriverList();
                }

                OnFinishedQueryDrivers?.Invoke(driverList);
            });
            // Returns an empty response right away. The real list arrives only through the event.
            return new DriverQueryResponse();
        }

        public DriverListResponse GetDriverList()
        {
            return SendRequest<DriverListResponse>(MethodBase.GetCurrentMethod());
        }

        public DefaultResponse ExportDriverListToFile(FilePathArgs args)
        {
            return SendRequest<DefaultResponse>(args, MethodBase.GetCurrentMethod());
        }

        public event OnGetDriverListFinished OnFinishedQueryDrivers;
    }
}
