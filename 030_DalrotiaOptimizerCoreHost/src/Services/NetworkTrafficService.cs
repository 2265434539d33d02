/*
 * Collects network traffic figures from a backend on a background task and lets clients poll for
 * them. isBusy is set on start and cleared by the task, which keeps to one collection at a time,
 * and the last result stays in networkTraffic.
 */
using System.Management;
using System.Reflection;

using Dalrotia.Optimizer.Core.Host.Database;
using Dalrotia.Optimizer.Core.Services.Interface;
using Dalrotia.Optimizer.Infrastructure.Database;

using Dalrotia.Optimizer.Core.Common.Library;
using Microsoft.Practices.Unity;

namespace Dalrotia.Optimizer.Core.Host.Services
{
  public class NetworkTrafficService : HostBaseService, INetworkTrafficServiceHost
  {
    [Dependency]
    public IUnityContainer Container
    {
      get { return _container; }
      // The backend is resolved only when registered, so without a registration networkBackend
      // stays null.
      set
      {
        _container  = value;
        if(_container.IsRegistered<INetworkTrafficBackend>())
          networkBackend  = _container.Resolve<INetworkTrafficBackend>();
      }
    }

    public NetworkTrafficResponse GetStatusNetworkTraffic()
    {
      // While a collection runs, this reports InProgress, so the client's poll waits for the result.
      if(isBusy)
        return new NetworkTrafficResponse { Response = EResponse.InProgress };

      // Before any collection has completed, Traffic is null.
      return new NetworkTrafficResponse { Response = EResponse.Finished, Traffic = networkTraffic };
    }

    public DefaultResponse StartGetNetworkTraffic()
    {
      if(isBusy)
        return new DefaultResponse { Response = EResponse.Busy };

      // Set before the task starts, so a second call made before the task runs already gets Busy.
      isBusy = true;

      TaskFactory.Start(MethodBase.GetCurrentMethod().Name, delegate
      {
        // Cleared even if GetNetworkTraffic throws, so a later start is accepted.
        try
        {
          networkTraffic  = networkBackend.GetNetworkTraffic();
        }
        finally
        {
          isBusy          = false;
        }
      });

      return new DefaultResponse { Response = EResponse.Success };
    }

    private IUnityContainer _container;
    private INetworkTrafficBackend networkBackend;
    private NetworkTraffic networkTraffic;
    private bool isBusy;
  }
}
