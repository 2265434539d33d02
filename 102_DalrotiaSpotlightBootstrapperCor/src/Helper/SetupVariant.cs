/*
 * Two variants: Online and Basic are aliases of Regular at 0, and WinStore is an alias of
 * WindowsStore at 1.
 */
namespace Dalrotia.Spotlight.Bootstrapper.Core.Helper
{
    public enum SetupVariant
    {
        Regular,
        
        WindowsStore,

        Online = Regular,

        WinStore = WindowsStore,

        Basic = Regular
    }
}
