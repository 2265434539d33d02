/*
 * One feature row for the upgrade panel: its title and its pro-only flag.
 */
namespace Dalrotia.GameBooster.UI.ViewModels.UpgradeNow
{
    public class FeatureInfo
    {
        public string Title { get; set; }

        public bool ProFeature { get; set; }
    }
}
