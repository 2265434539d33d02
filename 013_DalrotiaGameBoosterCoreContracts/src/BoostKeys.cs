/*
 * String keys for the boost options, each equal to its constant's name. Defaults holds a constant
 * of the same name for each of these six keys.
 */
namespace Dalrotia.GameBooster.Core.Contracts
{
    public static class BoostKeys
    {
        public const string WindowsSettings = "WindowsSettings";
        public const string PowerProfile = "PowerProfile";
        public const string BackgroundApps = "BackgroundApps";
        public const string CloseServices = "CloseServices";
        public const string ImproveNetwork = "ImproveNetwork";
        public const string StartGameAfterBoost = "StartGameAfterBoost";
    }
}
