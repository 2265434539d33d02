/*
 * Carries one license record between the license provider and store backends: id, subscription,
 * serial, beta flag, user name, email, the last check date and the expiration date.
 */
using System;

namespace Dalrotia.SystemSpeedup.Core.Host.Interfaces
{
    public class LicenseStoreBackendData
    {
        public string Id { get; set; }
        public string Subscription { get; set; }
        public DateTime LastCheckDate { get; set; }
        public DateTime ExpirationDate { get; set; }
        public string Serial { get; set; }
        public bool IsBeta { get; set; }
        public string UserName { get; set; }
        public string Email { get; set; }
    }
}
