/*
 * String forms of no and yes, "0" and "1", the same values the flags in Defaults use.
 */
namespace Dalrotia.GameBooster.Core.Contracts
{
    public static class DefaultValue
    {
        public static string No = "0";
        public static string Yes = "1";
    }
}
