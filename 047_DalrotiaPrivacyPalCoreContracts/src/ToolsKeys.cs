/*
 * Tool key names for the file shredder's algorithm and FileShredderLastMilitary, each equal to its
 * field name.
 */
namespace Dalrotia.PrivacyPal.Core.Contracts
{
    public static class ToolsKeys
    {
        public const string FileShredderAlgorithm = "FileShredderAlgorithm";
        public const string FileShredderLastMilitary = "FileShredderLastMilitary";
    }
}
