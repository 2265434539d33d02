using System.ComponentModel.Composition;
using Dalrotia.OE.WinCore.Interface;

namespace Dalrotia.OE.WinCore
{
    /// <summary>
    /// NOTE: before using this class consider using System.Threading.Timer instead
    /// </summary>
    [Export(typeof(IPeriodicTimer))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public class PeriodicTimer : SystemTimersBasedTimer, IPeriodicTimer
    {
        /// <summary>
        /// Passes true so the timer keeps firing at its interval until stopped; NonShared gives
        /// every importer its own timer.
        /// </summary>
        public PeriodicTimer()
            : base(true)
        {
        }
    }
}
