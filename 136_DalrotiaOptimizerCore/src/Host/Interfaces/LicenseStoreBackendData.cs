/*
 * Plain mutable holder for license and user fields, passed by ref into the license provider and
 * store backends so they can fill it in.
 */
using System;

namespace Dalrotia.Optimizer.Core.Host.Interfaces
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
