// Small extension methods the tray's classes call in forms the built libraries lack.
using System.Collections.Generic;
using Dalrotia.Acp;
using Dalrotia.Acp.Messages;
using Dalrotia.OE.Communicator.Interface;
using Dalrotia.OE.WinCore.Interface;

namespace Dalrotia.OE.WinCore.Extensions
{
    public static class TrayDynamicAccessExtensions
    {
        /// <summary>Reads a private field through reflection, typed.</summary>
        public static T DynamicFieldGet<T>(this object target, string fieldName)
        {
            return (T)target.DynamicFieldGet(fieldName);
        }
    }
}

namespace Dalrotia.OE.WinCore.Utility
{
    public static class ListExtensions
    {
        public static void AddIfNotExists<T>(this List<T> list, T item)
        {
            if (!list.Contains(item))
            {
                list.Add(item);
            }
        }
    }
}

namespace Dalrotia.OE.Systray
{
    public static class TrayBrokerExtensions
    {
        /// <summary>A request whose reply nobody waits for.</summary>
        public static void DispatchRequestAsync(this IMessageBroker messageBroker, WinCore.Interface.Message message)
        {
            messageBroker.DispatchRequestAsync(message, null, null);
        }

        /// <summary>An ACP request whose reply nobody waits for.</summary>
        public static void DispatchRequest(this IAcpMessageBroker acpMessageBroker, Request request)
        {
            acpMessageBroker.DispatchRequest(request, response => { });
        }
    }
}
