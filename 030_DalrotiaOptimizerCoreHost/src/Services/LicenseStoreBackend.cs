/*
 * Persists license data as encrypted binary values under a single registry key and reads it back.
 * Save writes a version marker of 4 followed by each field, passed through MyAHelper.Encrypt, plus
 * a hash tied to the current device. Load refuses data whose stored version is below 3, converts
 * version 3 fields into the current layout, and clears everything when the stored device hash does
 * not match this machine. Data older than version 4 is then written back through Save, so the next
 * load reads version 4.
 */
using Dalrotia.Optimizer.Common.Tools;
using Dalrotia.Optimizer.Core.Common.Library;
using Dalrotia.Optimizer.Core.Host.Interfaces;
using System;
using System.IO;
using System.Linq;
using System.Management;
using System.Security.Cryptography;
using System.Text;

namespace Dalrotia.Optimizer.Core.Host.Services
{
    public class LicenseStoreBackend : ILicenseStoreBackend
    {
        private const string MyAKeyName = "HKEY_LOCAL_MACHINE\\Software\\Dalrotia\\Optimizer\\MyA";

        private readonly Random _random = new Random();


        private DateTime MyADateToDateTime(string value)
        {
            DateTime result;
            if (DateTime.TryParse(value, out result))
            {
                return result;
            }
            Log.Warning(LogModule.Service, "Invalid MyA date value: " + value);
            return DateTime.MinValue;
        }

        private string DateTimeToMyADate(DateTime value)
        {
            return value.ToString("yyyy-MM-dd");
        }

        private string CreateString(int stringLength)
        {
            const string allowedChars = "ABCDEFGHJKLMNOPQRSTUVWXYZ123456789";
            var chars = new char[stringLength];

            for (int i = 0; i < stringLength; i++)
            {
                chars[i] = allowedChars[_random.Next(0, allowedChars.Length)];
            }

            return new string(chars);
        }

        private string GetFakeOtc(LicenseStoreBackendData licenseData)
        {
            // For the Optimizer product this yields five groups of five characters joined by
            // dashes, 29 characters in all. Every other product gets an empty string.
            return licenseData.Product() != LicenseStoreBackendProduct.Optimizer ? 
                String.Empty : 
                String.Format("{0}-{1}-{2}-{3}-{4}", CreateString(5), CreateString(5), CreateString(5), CreateString(5), CreateString(5));
        }

        private string GetLegacyType(LicenseStoreBackendData licenseData)
        {
            return licenseData.Product() == LicenseStoreBackendProduct.Optimizer ? "paid" : "free";
        }

        private string GetDeviceCheck()
        {
            // The device id is encoded as UTF-16 and hashed with MD5. The 16 hash bytes become 32
            // lowercase hex characters, which Load compares with the stored Check value.
            var deviceId = DeviceId.Get();
            using (var sha = MD5.Create())
            {
                sha.Initialize();
                sha.ComputeHash(Encoding.Unicode.GetBytes(deviceId));
                return string.Concat(sha.Hash.Select(x => x.ToString("X2"))).ToLowerInvariant();
            }
        }

        public bool Save(LicenseStoreBackendData licenseData)
        {
            try
            {
                Log.Verbose(LogModule.Service, "Saving license data");

                // The version is written first. An exception in any later write leaves the earlier
                // values in place, and the method then returns false.
                RegistryHelper.WriteInteger(MyAKeyName, "Version", 4);
                RegistryHelper.WriteBinary(MyAKeyName, "Number", MyAHelper.Encrypt(licenseData.Id));
                RegistryHelper.WriteBinary(MyAKeyName, "Subscription", MyAHelper.Encrypt(licenseData.Subscription));
                // Only year, month and day are stored, so the time of day is lost on a round trip.
                RegistryHelper.WriteBinary(MyAKeyName, "Last", MyAHelper.Encrypt(DateTimeToMyADate(licenseData.LastCheckDate)));
                RegistryHelper.WriteBinary(MyAKeyName, "Date", MyAHelper.Encrypt(DateTimeToMyADate(licenseData.ExpirationDate)));
                RegistryHelper.WriteBinary(MyAKeyName, "Beta", MyAHelper.Encrypt(licenseData.IsBeta ? "true" : "false"));
                RegistryHelper.WriteBinary(MyAKeyName, "Serial", MyAHelper.Encrypt(licenseData.Serial));
                RegistryHelper.WriteBinary(MyAKeyName, "Name", MyAHelper.Encrypt(licenseData.UserName));
                RegistryHelper.WriteBinary(MyAKeyName, "Adress", MyAHelper.Encrypt(licenseData.Email));
                RegistryHelper.WriteBinary(MyAKeyName, "Type", MyAHelper.Encrypt(GetLegacyType(licenseData)));
                RegistryHelper.WriteBinary(MyAKeyName, "Value", MyAHelper.Encrypt(GetFakeOtc(licenseData)));
                RegistryHelper.WriteBinary(MyAKeyName, "Check", MyAHelper.Encrypt(GetDeviceCheck()));

                return true;
            }
            catch (Exception ex)
            {
                Log.Error(LogModule.Service, "Unable to save license data: " + ex.Message);
                return false;
            }
        }

        public bool Load(ref LicenseStoreBackendData licenseData)
        {
            try
            {
                // Clearing first means a false return after a version mismatch leaves the data
                // empty. A failure partway through the reads can leave some fields filled.
                licenseData.Clear();

                // A missing Version value reads as 0, so a store that was never written fails this
                // check.
                var version = RegistryHelper.ReadInteger(MyAKeyName, "Version", 0);
                if (version < 3)
                {
                    Log.Warning(LogModule.Service, "License load version mismatch");
                    return false;
                }

                licenseData.Id = MyAHelper.Decrypt(RegistryHelper.ReadBinary(MyAKeyName, "Number", new byte[0]));
                licenseData.Subscription = MyAHelper.Decrypt(RegistryHelper.ReadBinary(MyAKeyName, "Subscription", new byte[0]));
                licenseData.LastCheckDate = MyADateToDateTime(MyAHelper.Decrypt(RegistryHelper.ReadBinary(MyAKeyName, "Last", new byte[0])));
                licenseData.ExpirationDate = MyADateToDateTime(MyAHelper.Decrypt(RegistryHelper.ReadBinary(MyAKeyName, "Date", new byte[0])));
                licenseData.IsBeta = MyAHelper.Decrypt(RegistryHelper.ReadBinary(MyAKeyName, "Beta", new byte[0])) == "true";
                licenseData.Serial = MyAHelper.Decrypt(RegistryHelper.ReadBinary(MyAKeyName, "Serial", new byte[0]));
                licenseData.UserName = MyAHelper.Decrypt(RegistryHelper.ReadBinary(MyAKeyName, "Name", new byte[0]));
                licenseData.Email = MyAHelper.Decrypt(RegistryHelper.ReadBinary(MyAKeyName, "Adress", new byte[0]));

                // Version 3 stored the serial in Number. Here the old Id becomes the Serial and is
                // doubled into the Id, so "X" becomes "X-X", and LastCheckDate restarts at the
                // current time.
                if (version == 3)
                {
                    licenseData.LastCheckDate = DateTime.Now;
                    licenseData.Serial = licenseData.Id;
                    licenseData.Id += "-" + licenseData.Id;
                    // Any subscription beginning with "null" is reduced to exactly "null".
                    if (licenseData.Subscription.StartsWith("null"))
                    {
                        licenseData.Subscription = "null";
                    }
                }

                var deviceCheck = MyAHelper.Decrypt(RegistryHelper.ReadBinary(MyAKeyName, "Check", new byte[0]));
                // The stored hash is lowercased before the comparison because GetDeviceCheck
                // always returns lowercase. A mismatch clears the data, but the method still
                // returns true.
                if (!deviceCheck.ToLowerInvariant().Equals(GetDeviceCheck()))
                {
                    Log.Warning(LogModule.Service, "License load check mismatch");
                    licenseData.Clear();
                }

                // The upgrade writes whatever licenseData holds at this point, including values
                // cleared by a device mismatch. Save's result is not checked.
                if (version < 4) //upgrade
                {
                    Save(licenseData);
                }

                return true;
            }
            catch (Exception ex)
            {
                Log.Error(LogModule.Service, "Unable to load license data: " + ex.Message);
                return false;
            }
        }
    }
}
