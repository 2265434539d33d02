using System;
using System.ComponentModel.Composition;

namespace Dalrotia.OE.WinCore
{
    /// <summary>
    /// Attribute decorating methods where the prescribed signature is
    ///    ScheduledDailyActionAttribute() : void/>
    /// </summary>
    [AttributeUsage(AttributeTargets.Method)]
    public class ScheduledDailyActionAttribute : ExportAttribute
    {
        /// <summary>
        /// MEF contract name under which daily scheduled methods are exported and discovered.
        /// </summary>
        public const string Contract = "ScheduledDailyActionAttribute";   // public to be accessible for unit tests

        public ScheduledDailyActionAttribute() : base(Contract)
        {
        }
    }
}
