/*
 * Marks service host initialization as complete through one shared ReadyIndicator created with a
 * fixed global name.
 */
using Dalrotia.OE.WinCore;

namespace Dalrotia.OE.ServiceHost
{
    public static class ServiceInitializationIndicator
    {
        private static readonly ReadyIndicator ReadyIndicator = new ReadyIndicator("Global\\Dalrotia.ServiceHost.Initialized");

        public static void SetInitialized()
        {
            ReadyIndicator.SetReady();
        }
    }
}
