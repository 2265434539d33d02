/*
 * Client proxy for the defragmenter host: each of the five methods hands its own reflection info,
 * plus its args where it has any, to the inherited SendRequest and returns the reply typed as that
 * method declares, with no local checks or state.
 */
using Dalrotia.SystemSpeedup.Core.Services.Interface;
using System;
using System.Reflection;

namespace Dalrotia.SystemSpeedup.Core.Client.Services.Services
{
  public class DefragmenterService : ClientBaseService,
                                     IDefragmenterServiceClient,
                                     IDefragmenterServiceBase
  {
    #region Class members and constructor
    protected override Type HostServiceType => typeof(IDefragmenterServiceHost);
    #endregion

    #region IDefragmenterServiceClient impl.
    /// <summary>
    /// Cancel, Start and RunWinDefragTrim pass their args object along unchanged; the two getters
    /// send none.
    /// </summary>
    public DefaultResponse Cancel(CancelDefragmenterArgs args)
    {
      return SendRequest<DefaultResponse>(args, MethodInfo.GetCurrentMethod());
    }
    public DefragmenterGetStatisticsResponse GetStatistics()
    {
      return SendRequest<DefragmenterGetStatisticsResponse>(MethodInfo.GetCurrentMethod());
    }
    public DefragmenterGetStatusResponse GetStatus()
    {
      return SendRequest<DefragmenterGetStatusResponse>(MethodInfo.GetCurrentMethod());
    }
    public DefaultResponse Start(StartDefragmenterArgs args)
    {
      return SendRequest<DefaultResponse>(args, MethodInfo.GetCurrentMethod());
    }
    public DefaultResponse RunWinDefragTrim(TrimDefragmenterArgs args)
    {
      return SendRequest<DefaultResponse>(args, MethodInfo.GetCurrentMethod());
    }

    #endregion
  }
}
