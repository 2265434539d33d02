/*
 * Turns a license expiration date into days left and expiry flags, measured against
 * DateTime.UtcNow, so callers pass UTC dates.
 */
namespace Dalrotia.OE.ServiceHost.AcpMessageRepository
{
    using System;
    using System.ComponentModel.Composition;

    [Export(typeof(IExpirationLogic))]
    public class ExpirationLogic : IExpirationLogic
    {
        public int GetDaysLeft(DateTime licenseExpirationDate)
        {
            // TimeSpan.Days truncates the fraction, so an expiry 2.5 days ahead gives 2 + 1 = 3.
            return (licenseExpirationDate - DateTime.UtcNow).Days + 1;
        }

        public bool WillExpire(DateTime licenseExpirationDate)
        {
            // True only strictly between 0 and 30 days ahead.
            return (licenseExpirationDate - DateTime.UtcNow).TotalDays < 30 && (licenseExpirationDate - DateTime.UtcNow).TotalDays > 0;
        }

        public bool WillExpireSoon(int daysLeft)
        {
            return daysLeft <= 7;
        }

        public bool WillExpireSoon(DateTime licenseExpirationDate)
        {
            return this.WillExpireSoon(this.GetDaysLeft(licenseExpirationDate));
        }
    }
}
