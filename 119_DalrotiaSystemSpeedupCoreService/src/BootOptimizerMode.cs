/*
 * Two boot optimizer modes, Normal and High, with values 0 and 1.
 */
namespace Dalrotia.SystemSpeedup.Core.Services.Interface
{
    public enum BootOptimizerMode
    {
        Normal,
        High
    }
}
