/*
 * Client proxy for the statistics host: each of the three query methods passes its own reflection
 * info, plus its args where present, to the inherited SendRequest and returns the typed reply.
 */
namespace Dalrotia.SystemSpeedup.Core.Client.Services.Services
{
  using Dalrotia.SystemSpeedup.Core.Services.Interface;
  using System;
  using System.Reflection;

  public class StatisticsService : ClientBaseService, IStatisticsServiceClient, 
                                   IStatisticsServiceBase
  {
    protected override Type HostServiceType => typeof(IStatisticsServiceHost);

    /// <summary>
    /// Like the event and utility proxies, this one needs a host registration name, which goes
    /// straight to the base constructor.
    /// </summary>
    public StatisticsService(string hostServiceRegistrationName)
      : base(hostServiceRegistrationName)
    {
    }

    #region IStatisticsServiceClient impl.
    public StatisticsGetCleanerResponse GetCleaner(StatisticsGetCleanerArgs args)
    {
      return SendRequest<StatisticsGetCleanerResponse>(args, MethodInfo.GetCurrentMethod());
    }
    public StatisticsGetTotalResponse GetTotal()
    {
      return SendRequest<StatisticsGetTotalResponse>(MethodInfo.GetCurrentMethod());
    }
    public StatisticsGetBenefitsResponse GetBenefits(StatisticsGetBenefitsArgs args)
    {
      return SendRequest<StatisticsGetBenefitsResponse>(args, MethodInfo.GetCurrentMethod());
    }
    #endregion
  }
}
