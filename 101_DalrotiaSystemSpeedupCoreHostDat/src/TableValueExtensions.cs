// The text-value conversions the host (095) calls on database values as extension methods, declared nowhere; they hand on to TableHelper.
namespace Dalrotia.SystemSpeedup.Core.Host.Database
{
    public static class TableValueExtensions
    {
        public static bool ToBool(this string value) => TableHelper.ToBool(value);
        public static int ToInt(this string value) => TableHelper.ToInt(value);
        public static long ToLong(this string value) => TableHelper.ToLong(value);
        public static string FromBool(this bool value) => TableHelper.FromBool(value);
    }
}
