/*
 * Exposes a single call that starts a restart of the computer.
 */
using Dalrotia.OE.WinCore.Interface;

namespace Dalrotia.OE.MiniGui
{
    public interface IRestartComputerTrigger
    {
        void InitiateRestart();
    }
}
