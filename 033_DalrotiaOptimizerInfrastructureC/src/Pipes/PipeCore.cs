// The pipe framing and message helpers the host pipe service calls (declared nowhere in the Optimizer;
// PrivacyPal 053 holds its own copy). A packet is one line "<id>#<type>:<json>\r\n".
using System;
using Dalrotia.Optimizer.Common.Tools;
using Dalrotia.Optimizer.Core.Services.Interface;

namespace Dalrotia.Optimizer.Infrastructure.Communication.Pipes
{
    public static class MessageCoordinator
    {
        public static string AssembleResponse(string message, string id) =>
            id + '#' + message + (message.EndsWith("\r\n") ? string.Empty : "\r\n");

        /// <summary>Splits "&lt;id&gt;#&lt;message&gt;"; empty message and id when the line has no id.</summary>
        public static string ParseMessage(string message, out string id)
        {
            var i = string.IsNullOrEmpty(message) ? -1 : message.IndexOf('#');
            id = i > 0 ? message.Substring(0, i) : string.Empty;
            return i > 0 ? message.Substring(i + 1) : string.Empty;
        }
    }

    public static class ContractExtensions
    {
        public static string CreateXml(this Message message)
        {
            try
            {
                return new MessageEnvelope { Message = message }.Serialize();
            }
            catch (Exception ex)
            {
                Log.Error(LogModule.PipeClient, "CreateXml " + ex.Message);
                return ex.ToString();
            }
        }

        public static MessageEnvelope Wrap(this string xml) => MessageEnvelope.Deserialize(xml);

        public static string AssembleResponse(this string message, string id) => MessageCoordinator.AssembleResponse(message, id);

        /// <summary>"&lt;hash of the assembly's full name&gt;#&lt;full type name&gt;": the type key MessageEnvelope resolves.</summary>
        public static string GetFriendlyName(this Type type) => type.Assembly.FullName.GetHashCode() + "#" + type.FullName;

        private static Type[] m_additionalTypes = new Type[0];

        /// <summary>Makes the [Serializable] types of an assembly known to MessageEnvelope (client and host modules call it).</summary>
        public static void RegisterAdditionalTypes(this System.Reflection.Assembly asm)
        {
            m_additionalTypes = System.Linq.Enumerable.ToArray(System.Linq.Enumerable.Union(m_additionalTypes,
                System.Linq.Enumerable.Where(asm.GetTypes(), t => t.GetCustomAttributes(typeof(SerializableAttribute), true).Length > 0)));
            MessageEnvelope.AdditionalTypes(m_additionalTypes);
        }

        /// <summary>The reply of a pipe request as T: ConnectionError when empty, Error when it can't be read.</summary>
        public static T CreateResponse<T>(this string xml) where T : DefaultResponse, new()
        {
            if (string.IsNullOrEmpty(xml))
            {
                Log.Error(LogModule.PipeClient, "CreateResponse null/empty xml data <" + typeof(T).FullName + ">");
                return new T { Response = EResponse.ConnectionError };
            }
            try
            {
                var message = MessageEnvelope.Deserialize(xml).Message;
                if (!(message is T))
                    Log.Error(LogModule.PipeClient, "Communication Error (Response type mismatch)! Client/Server version? " + xml);
                return (T)message ?? new T { Response = EResponse.Error };
            }
            catch (Exception)
            {
                Log.Error(LogModule.PipeClient, "CreateResponse Deserialize error <" + typeof(T).FullName + ">: " + xml);
                return new T { Response = EResponse.Error };
            }
        }
    }
}

namespace Dalrotia.Optimizer.Infrastructure.Communication.Interface
{
    /// <summary>Answer to a request whose method the service does not have (IsNull) or does not expose (IsPublic false).</summary>
    [Serializable]
    public class NotImplementedResponse : DefaultResponse
    {
        public NotImplementedResponse() { Response = EResponse.Invalid; }

        public string MethodName { get; set; }
        public bool IsNull { get; set; }
        public bool IsPublic { get; set; }
    }
}
