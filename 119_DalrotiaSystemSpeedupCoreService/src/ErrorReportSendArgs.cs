/*
 * Message carrying a single Delayed flag for an error report send request.
 */
namespace Dalrotia.SystemSpeedup.Core.Services.Interface
{
    using System;
    using Infrastructure.Communication.Interface;

    [Serializable]
    public class ErrorReportSendArgs : Message
    {
        public bool Delayed { get; set; }
    }
}
