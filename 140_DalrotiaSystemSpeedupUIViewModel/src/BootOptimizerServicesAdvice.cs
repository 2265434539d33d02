/*
 * Defines named integer codes 0 to 4 for the advice given about a boot optimizer service item.
 */
namespace Dalrotia.SystemSpeedup.UI.ViewModels
{
    public static class BootOptimizerServicesAdvice
    {
        public static readonly int CanStop = 0;
        public static readonly int BetterOn = 1;
        public static readonly int MustOn = 2;
        public static readonly int ShouldOn = 3;
        public static readonly int BetterKeep = 4;
    }
}
