/*
 * Declares license expiry checks: days left until a date, and whether a date or day count means
 * expiring or expiring soon.
 */
using System;

namespace Dalrotia.OE.ServiceHost.AcpMessageRepository
{
    public interface IExpirationLogic
    {
        int GetDaysLeft(DateTime licenseExpirationDate);
        bool WillExpireSoon(int daysLeft);
        bool WillExpire(DateTime licenseExpirationDate);
        bool WillExpireSoon(DateTime licenseExpirationDate);
    }
}
