/*
 * Client proxy for the system restore host. Most methods hand their reflection info and args to
 * the inherited SendRequest. QuerySystemRestorePoints and Restore instead give TaskFactory.Start a
 * delegate that sends the host request, then polls a companion status call every 50 ms. The
 * delegate reports the final result through OnFinishedQueryRestorePoints or OnRestoreFinished.
 * Both methods return an empty response straight away, so their real outcome is only available
 * through those events.
 */
using Dalrotia.SystemSpeedup.Core.Services.Interface;
using Dalrotia.SystemSpeedup.Core.Common.Library;
using System;
using System.Reflection;
using System.Threading;

namespace Dalrotia.SystemSpeedup.Core.Client.Services.Services
{
  public class SystemRestoreService : ClientBaseService, ISystemRestoreServiceClient, ISystemRestoreServiceBase
  {
    #region Class members and constructor
    protected override Type HostServiceType => typeof(ISystemRestoreServiceHost);
    #endregion
    #region ISystemRestoreServiceClient impl.
    public SystemRestoreResponse StartCreate(SystemRestoreStartCreateArgs args)
    {
      return SendRequest<SystemRestoreResponse>(args, MethodInfo.GetCurrentMethod());
    }
    public SystemRestoreResponse FinishCreate()
    {
      return SendRequest<SystemRestoreResponse>(MethodInfo.GetCurrentMethod());
    }
    public SystemRestoreResponse QuerySystemRestorePoints()
    {
      MethodBase currentMethod = MethodInfo.GetCurrentMethod();
      // The method info is captured outside the lambda because, inside it, GetCurrentMethod would
      // report the lambda's own method rather than QuerySystemRestorePoints; the reply to this
      // first request is ignored.
      TaskFactory.Start(currentMethod.Name, new Action(() => // we can't block the call
      {
        //first call method in host
        SendRequest<SystemRestoreResponse>(currentMethod);
        
        // Seeding Ready as false makes the loop wait and poll at least once; there is no timeout,
        // so polling lasts until the host reports Ready.
        SystemRestorePointsResponse response = new SystemRestorePointsResponse
        {
          Ready = false
        };
        while (!response.Ready)
        {
          Thread.Sleep(50);
          response = GetSystemRestorePoints();
        }

        // Handlers attached at any time before polling ends receive the ready list.
        if (OnFinishedQueryRestorePoints != null)
        {
          OnFinishedQueryRestorePoints(response);
        }
      }), null);

      return new SystemRestoreResponse();
    }
    public SystemRestorePointsResponse GetSystemRestorePoints()
    {
      return SendRequest<SystemRestorePointsResponse>(MethodInfo.GetCurrentMethod());
    }
    public SystemRestoreCreateStatusResponse GetCreateStatus()
    {
      return SendRequest<SystemRestoreCreateStatusResponse>(MethodInfo.GetCurrentMethod());
    }
    public DefaultResponse Restore(RestorePointArgs args)
    {
      MethodBase currentMethod = MethodInfo.GetCurrentMethod();
      TaskFactory.Start(currentMethod.Name, new Action(() => // we can't block the call
      {
        //first call method in host
        SendRequest<DefaultResponse>(args, currentMethod);

        // Same pattern as the restore-point query: InProgress seeds the loop, and whatever
        // non-InProgress status GetRestoreStatus returns is passed to OnRestoreFinished.
        DefaultResponse response = new DefaultResponse { Response = EResponse.InProgress };

        while (response.Response == EResponse.InProgress)
        {
          Thread.Sleep(50);
          response = GetRestoreStatus();
        }

        if (OnRestoreFinished != null)
        {
          OnRestoreFinished(response);
        }
      }), null);

      return new SystemRestoreResponse();
    }
    public DefaultResponse GetRestoreStatus()
    {
      return SendRequest<DefaultResponse>(MethodInfo.GetCurrentMethod());
    }
    public DefaultResponse Remove(RestorePointArgs args)
    {
      return SendRequest<DefaultResponse>(args, MethodInfo.GetCurrentMethod());
    }

    public event OnGetRestorePointsListFinished OnFinishedQueryRestorePoints;
    public event OnRestoreFinished OnRestoreFinished;

    #endregion
  }
}
