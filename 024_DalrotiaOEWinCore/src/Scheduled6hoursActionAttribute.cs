using System;
using System.ComponentModel.Composition;

namespace Dalrotia.OE.WinCore
{
    /// <summary>
    /// Attribute decorating methods where the prescribed signature is
    ///    Scheduled6hoursActionAttribute() : void/>
    /// </summary>
    [AttributeUsage(AttributeTargets.Method)]
    public class Scheduled6hoursActionAttribute : ExportAttribute
    {
        /// <summary>
        /// MEF contract name under which 6-hourly scheduled methods are exported and discovered.
        /// </summary>
        public const string Contract = "Scheduled6hoursActionAttribute";   // public to be accessible for unit tests

        public Scheduled6hoursActionAttribute() : base(Contract)
        {
        }
    }
}
