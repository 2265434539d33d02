namespace Dalrotia.OE.Communicator.Interface
{
    /// <summary>
    /// What is sent through ICommunicator.SendMessage; Command names the message and RawMessage can
    /// hold a raw envelope body.
    /// </summary>
    public class MessageInformation
    {
        public string Command { get; set; }
        /// <summary>
        /// Optional unique message id which can be used to find this message in the logs
        /// </summary>
        public string Id { get; set; }
        /// <summary>
        /// The RawMessage property is used to
        /// define pure ACP messages inside a SECURE.COMMAND Envelop
        /// </summary>
        public string RawMessage { get; set; }
    }
}
