/*
 * Carries an identifier string and a details string used to create an error report.
 */
using System;

namespace Dalrotia.Optimizer.Core.Services.Interface
{
    [Serializable]
    public class ErrorReportCreateArgs : DefaultArgs
    {
        public string Identifier { get; set; }

        public string Details { get; set; }
    }
}
