/*
 * Wraps a Message<JsonObject> as a data contract named elevated_messages. Its parameters, id,
 * command and response are exposed under the short member names p, id, c and r. Every property
 * reads and writes straight through to the wrapped message, so serializing or filling this object
 * serializes or fills that message.
 */
using System.Runtime.Serialization;
using Dalrotia.OE.WinCore.Interface;
using ServiceStack.Text;

namespace Dalrotia.OE.WinCore
{
    [DataContract(Name = "elevated_messages")]
    public class ElevatedMessage
    {
        private readonly Message<JsonObject> message;

        public ElevatedMessage(Message<JsonObject> message)
        {
            this.message = message;
        }

#pragma warning disable 618 // needed for serialization, not really obsolete
        public ElevatedMessage()
        {
            // Starts from an empty request whose fields the data members then set one by one.
            message = Interface.Message.CreateRequest<JsonObject>(null, null);
        }
#pragma warning restore 618

        public Message<JsonObject> Message
        {
            get { return message; }
        }

        [DataMember(Name = "p")]
        public JsonObject Parameters
        {
            get { return message.Parameters; }
            set { message.Parameters = value; }
        }

        [DataMember(Name = "id")]
        public string Id
        {
            get { return message.Id; }
            set { message.Id = value; }
        }

        [DataMember(Name = "c")]
        public Message.MessageCommand CommandId
        {
            get { return message.CommandId; }
            set { message.CommandId = value; }
        }

        [DataMember(Name = "r")]
        public Message.MessageResponse ResponseId
        {
            get { return message.ResponseId; }
            set { message.ResponseId = value; }
        }
    }
}
