/*
 * Message toggling upgrade content, with an origin value choosing which content.
 */
namespace Dalrotia.Optimizer.UI.Common
{
    public class UpgradeNowContentMessage
    {
        public bool Show { get; set; }
        public ShowUpgradeNowMessageOrigin Content { get; set; }
    }
}
