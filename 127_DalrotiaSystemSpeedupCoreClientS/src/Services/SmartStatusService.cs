/*
 * Client proxy for the drive status host: all three methods pass their own reflection info to the
 * inherited SendRequest and return its typed reply, with no local logic.
 */
using Dalrotia.SystemSpeedup.Core.Services.Interface;
using System;
using System.Reflection;

namespace Dalrotia.SystemSpeedup.Core.Client.Services.Services
{
  public class SmartStatusService : ClientBaseService, ISmartStatusServiceClient, ISmartStatusServiceBase
  {
    #region Class members and constructor
    protected override Type HostServiceType => typeof(ISmartStatusServiceHost);
    #endregion

    #region ISmartStatusServiceClient impl.
    public SmartStatusGetPhysicalDrivesResponse GetPhysicalDrives()
    {
      return SendRequest<SmartStatusGetPhysicalDrivesResponse>(MethodInfo.GetCurrentMethod());
    }
    public SmartStatusGetLogicalDrivesResponse GetLogicalDrives()
    {
      return SendRequest<SmartStatusGetLogicalDrivesResponse>(MethodInfo.GetCurrentMethod());
    }
    /// <summary>
    /// The only call that takes arguments; they are forwarded unchanged alongside the method info.
    /// </summary>
    public SmartStatusGetStatusResponse GetStatus(SmartStatusGetStatusArgs args)
    {
      return SendRequest<SmartStatusGetStatusResponse>(args, MethodInfo.GetCurrentMethod());
    }
    #endregion
  }
}
