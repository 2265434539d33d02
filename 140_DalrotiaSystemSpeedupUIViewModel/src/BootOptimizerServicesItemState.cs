/*
 * Defines named integer codes 0 to 3 for a boot optimizer service item's state.
 */
namespace Dalrotia.SystemSpeedup.UI.ViewModels
{
    public static class BootOptimizerServicesItemState
    {
        public static readonly int Enabled = 0;
        public static readonly int Disabled = 1;
        public static readonly int Delayed = 2;
        public static readonly int Remove = 3;
    }
}
