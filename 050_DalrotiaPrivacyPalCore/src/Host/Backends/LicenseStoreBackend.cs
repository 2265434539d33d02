/*
 * Persists licence data as encrypted binary values under one registry key and reads it back,
 * migrating older layouts. Save writes a Version number and each field through MyAHelper.Encrypt,
 * plus derived values: a product type word, a random code for Pro products and an MD5 fingerprint
 * of DeviceId.Get(). Load decrypts the fields, rejects versions below 3 and converts version 3
 * data to the version 4 shape. It clears everything when the stored fingerprint differs from this
 * device's, and re-saves whenever the stored version was below 4.
 */
using System;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using Dalrotia.Optimizer.Common.Tools;
using Dalrotia.PrivacyPal.Core.BackendInterfaces;
using Dalrotia.PrivacyPal.Core.CommonUtils;

namespace Dalrotia.PrivacyPal.Core.Host.Backends
{
    public class LicenseStoreBackend : ILicenseStoreBackend
    {
        private readonly string _myAKeyName = string.Format("HKEY_LOCAL_MACHINE\\Software\\Dalrotia\\{0}\\MyA", "PrivacyPal");
        private readonly Random _random = new Random();
        /// <summary>
        /// Parses with DateTime.TryParse under the current culture. Unparsable text becomes
        /// MinValue with a warning instead of an exception.
        /// </summary>
        private DateTime MyADateToDateTime(string value)
        {
            DateTime date;
            if (!DateTime.TryParse(value, out date))
            {
                Log.Warning(LogModule.License, "Invalid MyA date value: " + value);
                return DateTime.MinValue;
            }

            return date;
        }

        private string DateTimeToMyADate(DateTime value)
        {
            // "0001 - 01 - 01" -> Legacy MyA DateTime::MinValue
            return value.ToString("yyyy-MM-dd");
        }

        /// <summary>
        /// Draws each character independently from a 34-character alphabet, using the shared
        /// _random instance.
        /// </summary>
        private string CreateString(int stringLength)
        {
            const string allowedChars = "ABCDEFGHJKLMNOPQRSTUVWXYZ123456789";
            var chars = new char[stringLength];

            for (var i = 0; i < stringLength; i++)
            {
                chars[i] = allowedChars[_random.Next(0, allowedChars.Length)];
            }

            return new string(chars);
        }

        private string GetFakeOtc(LicenseStoreBackendData licenseData)
        {
            if (licenseData.Product() != LicenseStoreBackendProduct.Pro) {
                return string.Empty;
            }

            // Five groups of five characters joined by dashes, 29 characters in all. A fresh value
            // is drawn on every Save.
            return string.Format("{0}-{1}-{2}-{3}-{4}", CreateString(5), CreateString(5), CreateString(5), CreateString(5), CreateString(5));
        }

        private string GetLegacyType(LicenseStoreBackendData licenseData)
        {
            if (licenseData.Product() == LicenseStoreBackendProduct.Pro) {
                return "paid";
            }

            return "free";
        }

        /// <summary>
        /// Hashes the UTF-16 bytes of the device id and renders the 16-byte MD5 as 32 lowercase hex
        /// digits. Load compares this against the stored Check value.
        /// </summary>
        private string GetDeviceCheck()
        {
            var device = DeviceId.Get();
            using (var hash = MD5.Create())
            {
                hash.Initialize();
                hash.ComputeHash(Encoding.Unicode.GetBytes(device));
                return String.Concat(hash.Hash.Select(x => x.ToString("X2"))).ToLowerInvariant();
            }
        }

        public bool Save(LicenseStoreBackendData licenseData)
        {
            try
            {
                Log.Verbose(LogModule.License, "Saving license data");
                // Version 4: PrivacyPal
                // Version 3: Dalrotia Cleaner has empty subscription date, only expired date and ACP license id
                RegistryHelper.WriteInteger(_myAKeyName, "Version", 4);
                // Values are written one at a time, so if one write throws, the values already
                // written stay in the registry and Save returns false. "Adress" is also the value
                // name Load reads, so both spellings must stay in step.
                RegistryHelper.WriteBinary(_myAKeyName, "Number", MyAHelper.Encrypt(licenseData.Id));
                RegistryHelper.WriteBinary(_myAKeyName, "Subscription", MyAHelper.Encrypt(licenseData.Subscription));
                RegistryHelper.WriteBinary(_myAKeyName, "Last", MyAHelper.Encrypt(DateTimeToMyADate(licenseData.LastCheckDate)));
                RegistryHelper.WriteBinary(_myAKeyName, "Date", MyAHelper.Encrypt(DateTimeToMyADate(licenseData.ExpirationDate)));
                RegistryHelper.WriteBinary(_myAKeyName, "Beta", MyAHelper.Encrypt(licenseData.IsBeta ? "true" : "false"));
                RegistryHelper.WriteBinary(_myAKeyName, "Serial", MyAHelper.Encrypt(licenseData.Serial));
                RegistryHelper.WriteBinary(_myAKeyName, "Name", MyAHelper.Encrypt(licenseData.UserName));
                RegistryHelper.WriteBinary(_myAKeyName, "Adress", MyAHelper.Encrypt(licenseData.Email));
                RegistryHelper.WriteBinary(_myAKeyName, "Type", MyAHelper.Encrypt(GetLegacyType(licenseData)));
                // Load in this class never reads Type or Value back.
                RegistryHelper.WriteBinary(_myAKeyName, "Value", MyAHelper.Encrypt(GetFakeOtc(licenseData)));
                RegistryHelper.WriteBinary(_myAKeyName, "Check", MyAHelper.Encrypt(GetDeviceCheck()));
                return true;
            }
            catch (Exception e)
            {
                Log.Error(LogModule.License, "Unable to save license data: " + e.Message);
                return false;
            }
        }

        public bool Load(ref LicenseStoreBackendData licenseData)
        {
            try
            {
                // Clearing first means a false return leaves licenseData empty or partly filled,
                // never holding the caller's old values.
                licenseData.Clear();

                var version = RegistryHelper.ReadInteger(_myAKeyName, "Version", 0);

                // A missing Version reads as 0, so an absent store fails here.
                if (version < 3)
                {
                    Log.Warning(LogModule.License, "License load version mismatch");
                    return false;
                }

                licenseData.Id = MyAHelper.Decrypt(RegistryHelper.ReadBinary(_myAKeyName, "Number"));
                licenseData.Subscription = MyAHelper.Decrypt(RegistryHelper.ReadBinary(_myAKeyName, "Subscription"));
                licenseData.LastCheckDate = MyADateToDateTime(MyAHelper.Decrypt(RegistryHelper.ReadBinary(_myAKeyName, "Last")));
                licenseData.ExpirationDate = MyADateToDateTime(MyAHelper.Decrypt(RegistryHelper.ReadBinary(_myAKeyName, "Date")));
                licenseData.IsBeta = (MyAHelper.Decrypt(RegistryHelper.ReadBinary(_myAKeyName, "Beta")) == "true");
                licenseData.Serial = MyAHelper.Decrypt(RegistryHelper.ReadBinary(_myAKeyName, "Serial"));
                licenseData.UserName = MyAHelper.Decrypt(RegistryHelper.ReadBinary(_myAKeyName, "Name"));
                licenseData.Email = MyAHelper.Decrypt(RegistryHelper.ReadBinary(_myAKeyName, "Adress"));

                // convert version 3 (ACP Dalrotia Cleaner) to version 4 (ACP PrivacyPal)
                if (version == 3)
                {
                    licenseData.LastCheckDate = DateTime.Now;
                    licenseData.Serial = licenseData.Id;
                    // For example, a stored Id of "K7" becomes Serial "K7" and Id "K7-K7". The
                    // serial is then the second dash-separated part, the same way
                    // LicenseProviderBackend derives Serial from ACP ids.
                    licenseData.Id = licenseData.Id + "-" + licenseData.Id;
                    if (licenseData.Subscription.StartsWith("null"))
                    {
                        licenseData.Subscription = "null";
                    }
                }

                // On a fingerprint mismatch the data is cleared but the method still returns true,
                // so callers see an empty record instead of a failure.
                if (!MyAHelper.Decrypt(RegistryHelper.ReadBinary(_myAKeyName, "Check")).ToLowerInvariant().Equals(GetDeviceCheck()))
                {
                    Log.Warning(LogModule.License, "License load check mismatch");
                    licenseData.Clear();
                }

                // if converting, resave the new version
                if (version < 4)
                {
                    // This runs after the fingerprint check, so a mismatched old store is
                    // rewritten with cleared fields and this device's Check value. The Save result
                    // is ignored.
                    Save(licenseData);
                }

                return true;
            }
            catch (Exception e)
            {
                Log.Error(LogModule.License, "Unable to load license data: " + e.Message);
                return false;
            }
        }
    }
}
