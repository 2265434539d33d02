/*
 * Converts a WinAvEvent to the ServiceEvent shape that EventSender transmits. It copies ids,
 * texts, language and module and type fields, turns DateTime into Unix seconds cast to int, fixes
 * Global at 1 and sends an empty list when Parameters is null.
 */
using Dalrotia.OE.AvConnector.Interface;
using Dalrotia.OE.WinCore.Interface;
using ServiceStack.Text;
using System;
using System.Collections.Generic;

namespace Dalrotia.OE.AvConnector.Extensions
{
    public static class WinAvEventExtensions
    {
        public static ServiceEvent ToServiceEvent(this WinAvEvent winAvEvent)
        {
            return new ServiceEvent
            {
                EventId = winAvEvent.EventId,
                ServiceName = winAvEvent.ServiceName,
                Global = 1,
                Language = winAvEvent.Language,
                Date = (int)winAvEvent.DateTime.ToUnixTime(),
                SourceId = (long)winAvEvent.ModuleId,
                Source = winAvEvent.Module,
                TypeId = (long)winAvEvent.TypeId,
                Type = winAvEvent.Type,
                Action = winAvEvent.Title,
                ActionId = winAvEvent.TitleId,
                MessageId = (long)winAvEvent.MessageId,
                Message = winAvEvent.Message,
                Parameters = winAvEvent.Parameters ?? new List<string>(),
            };
        }
    }
}
