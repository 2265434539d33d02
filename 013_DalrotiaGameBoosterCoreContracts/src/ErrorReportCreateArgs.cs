/*
 * Argument for IErrorReportService.CreateReport: an identifier string and free-text details.
 */
using System;

namespace Dalrotia.GameBooster.Core.Contracts
{
    [Serializable]
    public class ErrorReportCreateArgs
    {
        public string Identifier { get; set; }
        public string Details { get; set; }
    }
}
