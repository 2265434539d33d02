/*
 * String forms of boolean setting values: "0" for no and "1" for yes.
 */
namespace Dalrotia.SystemSpeedup.Core.Services.Interface
{
    public static class DefaultValue
    {
        public const string No  = "0";
        public const string Yes = "1";
    }
}
