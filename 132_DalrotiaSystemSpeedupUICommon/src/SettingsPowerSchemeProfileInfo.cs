/*
 * Pairs a name with a key for a list; ToString casts Name, so Name must be a string or null.
 */
namespace Dalrotia.SystemSpeedup.UI.Common
{
    public class SettingsPowerSchemeProfileInfo
    {
        public object Name;
        public object Key;

        public override string ToString()
        {
            return (string)Name;
        }
    }
}
