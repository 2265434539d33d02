/*
 * Client-side notification calls: each method casts its argument to Message, passes it with its
 * own MethodBase to the inherited SendRequest, and converts the reply to a typed response.
 */
using System;
using System.Reflection;
using Dalrotia.SystemSpeedup.Core.Services.Interface;
using Dalrotia.SystemSpeedup.Infrastructure.Communication.Interface;
using Dalrotia.SystemSpeedup.Infrastructure.Communication.Pipes;

namespace Dalrotia.SystemSpeedup.Core.Client.Services.Services
{
  public class NotificationService : ClientPipeServiceBase, INotificationService
  {
    #region ClientPipeService members
    /// <summary>
    /// Overrides the base member to give the interface type rather than the concrete class.
    /// </summary>
    public override Type ServiceRegistrationType
    {
      get { return typeof(INotificationService); }
    } 
    #endregion

    #region INotificationService Members

    public NotificationCommandResponse NewMessage(NotificationNewMessageArgs args)
    {
      // GetCurrentMethod yields this method's own MethodBase, so renaming the method changes what
      // SendRequest receives.
      return SendRequest((Message)args, MethodInfo.GetCurrentMethod()).CreateResponse<NotificationCommandResponse>();
    }

    public NotificationMessagesResponse GetMessages(NotificationGetMessagesArgs args)
    {
      return SendRequest((Message)args, MethodInfo.GetCurrentMethod()).CreateResponse<NotificationMessagesResponse>();
    }
    #endregion
  }
}
