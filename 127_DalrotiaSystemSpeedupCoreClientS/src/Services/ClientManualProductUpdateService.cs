/*
 * Client proxy for the manual product update host: Check, Download, Install and GetStatus each
 * pass only their own reflection info to the inherited SendRequest, with no arguments or local
 * state, and return its reply.
 */
namespace Dalrotia.SystemSpeedup.Core.Client.Services.Services
{
  using Dalrotia.SystemSpeedup.Core.Services.Interface;
  using System;
  using System.Reflection;

  public class ClientManualProductUpdateService : ClientBaseService, IManualProductUpdateServiceClient,
                                       IManualProductUpdateServiceBase
  {
    protected override Type HostServiceType => typeof(IManualProductUpdateServiceHost);


    #region IManualProductUpdateServiceClient impl.
    public DefaultResponse Check()
    {
      return SendRequest<DefaultResponse>(MethodInfo.GetCurrentMethod());
    }
    public DefaultResponse Install()
    {
      return SendRequest<DefaultResponse>(MethodInfo.GetCurrentMethod());
    }
    public DefaultResponse Download()
    {
      return SendRequest<DefaultResponse>(MethodInfo.GetCurrentMethod());
    }
    /// <summary>
    /// The only call with its own response type; the other three return a plain DefaultResponse.
    /// </summary>
    public ManualProductUpdateGetStatusResponse GetStatus()
    {
      return SendRequest<ManualProductUpdateGetStatusResponse>(MethodInfo.GetCurrentMethod());
    }
    #endregion
  }
}
