// The licence store, licence provider and feature table LicenseService uses (missing from GameBooster),
// shaped as PrivacyPal's (050) are. The provider is a stand-in for the ACP licence server: it always refuses.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using Dalrotia.GameBooster.Core.CommonUtils;
using Dalrotia.GameBooster.Core.Contracts;
using Dalrotia.GameBooster.Core.Service.BackendInterfaces;
using Microsoft.Win32;

namespace Dalrotia.GameBooster.Core.Service.BackendInterfaces
{
    /// <summary>
    /// Product of the stored licence: Pro only while the record is valid.
    /// </summary>
    public enum LicenseStoreBackendProduct { Free = 0, Pro = 1 }

    public enum LicenseFeatureStoreEntry { Enabled = 0, Disabled = 1, Hidden = 2 }

    /// <summary>
    /// Load fills the caller's object in place and reports through its bool whether a record was
    /// found.
    /// </summary>
    public interface ILicenseStoreBackend
    {
        bool Save(LicenseStoreBackendData licenseData);
        bool Load(ref LicenseStoreBackendData licenseData);
    }

    /// <summary>
    /// Returns an int status; the provider here only ever returns GetLicenseNotFound.
    /// </summary>
    public interface ILicenseProviderBackend
    {
        int GetLicenseData(ref LicenseStoreBackendData licenseData);
        int GetUserData(ref LicenseStoreBackendData licenseData);
    }

    /// <summary>
    /// Load must run before GetEntry, which reads the table that Load builds.
    /// </summary>
    public interface ILicenseFeatureStoreBackend
    {
        void Load();
        void Unload();
        LicenseFeatureStoreEntry GetEntry(int productId, string featureName);
    }

    public class LicenseStoreBackendData
    {
        public string Serial { get; set; }
        public string Subscription { get; set; }
        public DateTime LastCheckDate { get; set; }
        public DateTime ExpirationDate { get; set; }
        public bool IsBeta { get; set; }
        public string UserName { get; set; }
        public string Email { get; set; }

        /// <summary>
        /// Resets strings to empty and dates to DateTime.MinValue. A cleared record has no serial,
        /// so it is neither valid nor available.
        /// </summary>
        public void Clear()
        {
            Serial = Subscription = UserName = Email = string.Empty;
            LastCheckDate = ExpirationDate = DateTime.MinValue;
            IsBeta = false;
        }

        /// <summary>Valid: a serial, checked within three months, expiring in the future (but not 20 years ahead).</summary>
        private bool Valid => !string.IsNullOrWhiteSpace(Serial) && ExpirationDate > DateTime.Now && ExpirationDate < DateTime.Now.AddYears(20)
                              && LastCheckDate <= DateTime.Now && LastCheckDate >= DateTime.Now.AddMonths(-3);

        /// <summary>
        /// A serial last checked a month ago and expiring next year is Pro. The same serial last
        /// checked four months ago is Free, even though it has not expired.
        /// </summary>
        public LicenseStoreBackendProduct Product() => Valid ? LicenseStoreBackendProduct.Pro : LicenseStoreBackendProduct.Free;

        /// <summary>A valid or an expired licence is available (an expired one is Free).</summary>
        public bool Available() => Valid || (!string.IsNullOrWhiteSpace(Serial) && ExpirationDate <= DateTime.Now);
    }
}

namespace Dalrotia.GameBooster.Core.Host.Services
{
    /// <summary>The licence under HKLM\Software\Dalrotia\GameBooster\MyA, bound to the device id by an MD5 check value.</summary>
    public class LicenseStoreBackend : ILicenseStoreBackend
    {
        /// <summary>
        /// Stored under the machine hive, so writing it needs rights to HKLM.
        /// </summary>
        private const string Key = @"HKEY_LOCAL_MACHINE\Software\Dalrotia\GameBooster\MyA";

        private static string DeviceCheck()
        {
            // Lowercase hex MD5 of the device id's UTF-16 bytes, 32 characters long; a null id is
            // hashed as an empty string.
            using (var md5 = MD5.Create())
                return string.Concat(md5.ComputeHash(Encoding.Unicode.GetBytes(DeviceId.Get() ?? string.Empty)).Select(b => b.ToString("x2")));
        }

        public bool Save(LicenseStoreBackendData d)
        {
            // Writes every field as a string: dates as yyyy-MM-dd and null fields as empty
            // strings. The device check is added so the record loads only on the same device.
            foreach (var v in new Dictionary<string, string> { { "Serial", d.Serial }, { "Subscription", d.Subscription }, { "Last", d.LastCheckDate.ToString("yyyy-MM-dd") },
                { "Date", d.ExpirationDate.ToString("yyyy-MM-dd") }, { "Beta", d.IsBeta ? "true" : "false" }, { "Name", d.UserName }, { "Address", d.Email }, { "Check", DeviceCheck() } })
                Registry.SetValue(Key, v.Key, v.Value ?? string.Empty);
            // Always true; a registry error throws instead.
            return true;
        }

        public bool Load(ref LicenseStoreBackendData d)
        {
            // Cleared first, so a refused load leaves the record empty rather than half filled.
            d.Clear();
            string Read(string name) => Registry.GetValue(Key, name, null) as string ?? string.Empty;
            // A missing Check value reads as empty and never equals the 32-character hash, so an
            // empty store counts as no licence.
            if (Read("Check") != DeviceCheck())
            {
                Log.Warning(LogModule.Licensing, "No licence stored for this device");
                return false;
            }
            // A missing or unparseable date leaves DateTime.MinValue, which fails the Valid check.
            DateTime.TryParse(Read("Last"), out var last);
            DateTime.TryParse(Read("Date"), out var date);
            d.Serial = Read("Serial");
            d.Subscription = Read("Subscription");
            d.LastCheckDate = last;
            d.ExpirationDate = date;
            d.IsBeta = Read("Beta") == "true";
            d.UserName = Read("Name");
            d.Email = Read("Address");
            return true;
        }
    }

    /// <summary>Stand-in for the licence server (reached through ACP): it finds no licence for this device, ever.</summary>
    public class LicenseProviderBackend : ILicenseProviderBackend
    {
        public const int GetLicenseNotFound = 2;

        public int GetLicenseData(ref LicenseStoreBackendData licenseData)
        {
            // Clears the record but stamps LastCheckDate with the current time.
            licenseData.Clear();
            licenseData.LastCheckDate = DateTime.Now;
            return GetLicenseNotFound;
        }

        public int GetUserData(ref LicenseStoreBackendData licenseData) => GetLicenseNotFound;
    }

    /// <summary>Features by product id (LicenseProduct): Free has every feature disabled, Pro every one enabled.</summary>
    public class LicenseFeatureStoreBackend : ILicenseFeatureStoreBackend
    {
        /// <summary>
        /// Null until Load runs, and again after Unload.
        /// </summary>
        private Dictionary<int, LicenseFeatureStoreEntry> _table;

        public void Load() => _table = new Dictionary<int, LicenseFeatureStoreEntry>
            { { (int)LicenseProduct.Free, LicenseFeatureStoreEntry.Disabled }, { (int)LicenseProduct.Pro, LicenseFeatureStoreEntry.Enabled } };

        public void Unload() => _table = null;

        public LicenseFeatureStoreEntry GetEntry(int productId, string featureName)
            => Enum.IsDefined(typeof(LicenseFeature), featureName) && _table.TryGetValue(productId, out var entry) ? entry : LicenseFeatureStoreEntry.Disabled;
    }
}
