namespace Dalrotia.OE.Communicator.Interface
{
    using System.ServiceModel;

    /// <summary>
    /// Sessions are required because the duplex callback channel is bound to each client session.
    /// </summary>
    [ServiceContract(
        CallbackContract = typeof(ICommunicatorCallbacks),
        SessionMode = SessionMode.Required)]
    public interface ICommunicatorService
    {
        /// <summary>
        /// Registers the WCF message channel.
        /// </summary>
        /// <param name="messagePrefix">The Message prefix.</param>
        [OperationContract]
        void RegisterWcfMessageChannel(string messagePrefix);

        /// <summary>
        /// Unregisters the WCF message channel.
        /// </summary>
        /// <param name="messagePrefix">The Message prefix.</param>
        [OperationContract]
        void UnregisterWcfMessageChannel(string messagePrefix);

        /// <summary>
        /// Async dispatch of the registered Message. Can be route to a speficic channel.
        /// Default not supported as the AOS separated in multiple channeles have to be delivered explicit.
        /// If all channes should get message specify target receiver as "broadcast".
        /// </summary>
        /// <param name="messageId">The unique ID of the message. Contains the short message prefix</param>
        /// <param name="command">The Message command.</param>
        /// <param name="jsonMessage">The JSON Message</param>
        /// <param name="targetUserSid">The target Windows User Sid. This is the Sid set on the Windows level by LogonLogoffChecker</param>
        [OperationContract]
        void DispatchMessageAsync(string messageId, string command, string jsonMessage, string targetUserSid);

        /// <summary>
        /// Synchronous dispatch of the registered message. Can be route to a speficic channel.
        /// Default not supported as the AOS separated in multiple channeles have to be delivered explicit
        /// If all channes should get message specify target receiver as "broadcast".
        /// </summary>
        /// <param name="messageId">The unique ID of the message. Contains the short message prefix</param>
        /// <param name="command">The Message command.</param>
        /// <param name="jsonMessage">The JSON Message</param>
        /// <param name="targetUserSid">The target Windows User Sid. This is the Sid set on the Windows level by LogonLogoffChecker</param>
        [OperationContract]
        void DispatchMessage(string messageId, string command, string jsonMessage, string targetUserSid);

        /// <summary>
        /// Registers the message handler.
        /// </summary>
        /// <param name="messagePrefix">The Message prefix.</param>
        /// <param name="targetUserSid">The target user Sid. If Null default communication channel is used.</param>
        [OperationContract]
        void RegisterMessageHandler(string messagePrefix, string targetUserSid);

        /// <summary>
        /// Liveness check; a call that returns at all means the service answered.
        /// </summary>
        [OperationContract]
        bool IsAlive();
    }
}
