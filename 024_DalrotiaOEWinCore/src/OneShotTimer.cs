using System.ComponentModel.Composition;
using Dalrotia.OE.WinCore.Interface;

namespace Dalrotia.OE.WinCore
{
    /// <summary>
    /// NOTE: before using this class consider using System.Threading.Timer instead
    /// </summary>
    [Export(typeof(IOneShotTimer))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public class OneShotTimer : SystemTimersBasedTimer, IOneShotTimer
    {
        /// <summary>
        /// Passes false so the timer fires once and does not re-arm; the base class is not shown,
        /// so the meaning of the flag is taken from this pairing with PeriodicTimer.
        /// </summary>
        public OneShotTimer()
            : base(false)
        {
        }
    }
}
