/*
 * Plain data holder for one license record, with public fields for key, type, device limit,
 * runtime and its unit, expiration, subscription, and beta and expiry flags.
 */
namespace Dalrotia.SystemSpeedup.Core.Services.Interface
{
    public class AcpLicense
    {
        public string Id;
        public string AppId;
        public string Key;
        public string Type;
        public int   DeviceLimit;
        public int   Runtime;
        public string RuntimeUnit;
        public System.DateTime ExpirationDate;
        public int   Subscription;
        public string SubscriptionType;
        public bool  IsBetaOtc;
        public bool  Expired;
    }
}
