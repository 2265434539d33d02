/*
 * Holds one parsed detection rule: a category, an optional extra category name used as a result
 * key, and a text to look for in installed program names.
 */
namespace Dalrotia.SystemSpeedup.Analyzer.SoftwareDetector
{
    public struct ConfigEntry
    {
        public Types Type;
        public string AltType;
        public string Name;

        public enum Types
        {
            optimizer,
            password,
            vpn,
            updater,
            privacy,
            antivirus,
            /// <summary>
            /// ConfigReader assigns none when the first field names no other member, and
            /// SoftwareDetector drops it from its initial result set.
            /// </summary>
            none,
        }

    }
}
