/*
 * Adds a result code to Message; it is Ok from construction unless a subclass or sender changes
 * it.
 */
using System;

namespace Dalrotia.SystemSpeedup.Core.Services.Interface
{
    [Serializable]
    public class DefaultResponse : Message
    {
        public EResponse Response { get; set; }

        public DefaultResponse() : base()
        {
            Response = EResponse.Ok;
        }
    }
}
