/*
 * Declares one operation for setting cookies, with no arguments or result.
 */
namespace Dalrotia.OE.ServiceHost
{
    public interface ICookieAccessor
    {
        void SetCookies();
    }
}
