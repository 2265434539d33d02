/*
 * Names two plugins; by declaration order GameBooster is 0 and PrivacyOptimizer is 1.
 */
namespace Dalrotia.SystemSpeedup.UI.ViewModels.Utilities
{
    public enum SpeedupPlugins
    {
        GameBooster,
        PrivacyOptimizer
    }
}
