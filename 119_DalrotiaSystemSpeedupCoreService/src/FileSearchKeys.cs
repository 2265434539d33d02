/*
 * String constants naming the file search settings; each value spells its own identifier exactly,
 * so the key string other code sees is the value.
 */
namespace Dalrotia.SystemSpeedup.Core.Services.Interface
{
    public static class FileSearchKeys
    {
        public const string CheckUserAccessibility = "CheckUserAccessibility";
        public const string ShowHidden = "ShowHidden";
        public const string ShowSystem = "ShowSystem";
        public const string ExcludedPaths = "ExcludedPaths";
    }
}
