/*
 * Client proxy for the event-sending host: SendEvent hands its args and its own reflection info to
 * the inherited SendRequest and returns the reply.
 */
namespace Dalrotia.SystemSpeedup.Core.Client.Services.Services
{
  using Dalrotia.SystemSpeedup.Core.Services.Interface;
  using System;
  using System.Reflection;

  public class MixpanelService : ClientBaseService, IMixpanelServiceClient,
                                 IMixpanelServiceBase
  {
    protected override Type HostServiceType => typeof(IMixpanelServiceHost);

    /// <summary>
    /// Takes the host registration name from the caller and passes it unchanged to the base
    /// constructor.
    /// </summary>
    public MixpanelService(string hostServiceRegistrationName)
      : base(hostServiceRegistrationName)
    {
    }

    #region IMixpanelServiceClient impl.
    public DefaultResponse SendEvent(MixpanelSendEventArgs args)
    {
      return SendRequest<DefaultResponse>(args, MethodInfo.GetCurrentMethod());
    }
    #endregion
  }
}
