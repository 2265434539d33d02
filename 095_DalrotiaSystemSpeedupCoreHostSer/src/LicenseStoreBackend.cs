/*
 * Persists license data in a registry key under HKEY_LOCAL_MACHINE, with each field encrypted
 * separately by MyAHelper and stored as a binary value. Save writes every field plus derived
 * values: a legacy type string, a random key-shaped string and a hash of the device id. It also
 * stamps the Version value. Load reads the fields back, converts the V3 layout, applies a
 * one-month trial reset when the version is KeyReset and the product marker matches, and clears
 * everything when the stored device hash differs from this machine's. When the stored version is
 * below V4, Load calls Save so the data is rewritten. _version is reread from the registry by each
 * call.
 */
#region using directives

using Dalrotia.Optimizer.Common.Tools;
using Dalrotia.SystemSpeedup.Core.Common.Library;
using Dalrotia.SystemSpeedup.Core.Host.Interfaces;
using System;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

#endregion

namespace Dalrotia.SystemSpeedup.Core.Host.Services
{
    public class LicenseStoreBackend : ILicenseStoreBackend
    {
        private static readonly string MyAKeyName = @"HKEY_LOCAL_MACHINE\Software\Dalrotia\Speedup\MyA";
        private static readonly byte[] TrialForeverMagic = 
            { 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00 };

        /// <summary>
        /// An empty or unparseable value logs a warning and yields DateTime.MinValue. TryParse uses
        /// the current culture, but the yyyy-MM-dd form written by DateTimeToMyADate parses in
        /// common cultures.
        /// </summary>
        private DateTime MyADateToDateTime(string value)
        {
            DateTime parsedDateTime;
            if (!DateTime.TryParse(value, out parsedDateTime))
            {
                Log.Warning(LogModule.Optimizer, $"Invalid MyA date value: {value}");
                return DateTime.MinValue;
            }
            return parsedDateTime;
        }

        /// <summary>
        /// Only the date is kept, so LastCheckDate loses its time of day in a save and load round
        /// trip.
        /// </summary>
        private string DateTimeToMyADate(DateTime value)
        {
            return value.ToString("yyyy-MM-dd");
        }

        private readonly Random _random = new Random();

        private string CreateString(int stringLength)
        {
            const string allowedChars = "ABCDEFGHJKLMNOPQRSTUVWXYZ123456789";
            char[] chars = new char[stringLength];

            for (int i = 0; i < stringLength; i++)
            {
                chars[i] = allowedChars[_random.Next(0, allowedChars.Length)];
            }

            return new string(chars);
        }

        /// <summary>
        /// Only JustAntiSpyware data gets a value: five random groups of five characters joined by
        /// dashes, 29 characters in all. The value is regenerated on every Save. All other products
        /// store an empty string.
        /// </summary>
        private string GetFakeOtc(LicenseStoreBackendData licenseData)
        {
            if (licenseData.Product() != LicenseStoreBackendProduct.JustAntiSpyware)
            {
                return string.Empty;
            }

            return $"{CreateString(5)}-{CreateString(5)}-{CreateString(5)}-{CreateString(5)}-{CreateString(5)}";
        }

        private string GetLegacyType(LicenseStoreBackendData licenseData)
        {
            if (licenseData.Product() == LicenseStoreBackendProduct.JustAntiSpyware)
            {
                return "paid";
            }
            return "free";
        }

        /// <summary>
        /// The initial value 4 is overwritten by the registry read at the start of both Save and
        /// Load.
        /// </summary>
        private int _version = 4;

        /// <summary>
        /// MD5 of the UTF-16 bytes of the device id, returned as 32 lower-case hex characters. Load
        /// compares the stored Check value against this.
        /// </summary>
        private string GetDeviceCheck()
        {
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
                Log.Verbose(LogModule.Optimizer, "Saving license data");

                // The current version is read before writing so that a KeyReset marker survives a
                // save. Any other value, including 0 for a missing entry, becomes V4.
                _version = (int)RegistryHelper.ReadInteger(MyAKeyName, "Version", 0);
                RegistryHelper.WriteInteger(MyAKeyName, "Version", _version == (int)VersionToken.KeyReset ? (int)VersionToken.KeyReset : (int)VersionToken.V4);
                RegistryHelper.WriteBinary(MyAKeyName, "Number", MyAHelper.Encrypt(licenseData.Id));
                RegistryHelper.WriteBinary(MyAKeyName, "Subscription", MyAHelper.Encrypt(licenseData.Subscription));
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
                Log.Error(LogModule.Optimizer, $"Unable to save license data: {ex.Message}");
                return false;
            }
        }

        public bool Load(ref LicenseStoreBackendData licenseData)
        {
            try
            {
                // The data is cleared first, so a version rejection or an exception leaves
                // licenseData empty rather than half filled.
                licenseData.Clear();

                _version = (int)RegistryHelper.ReadInteger(MyAKeyName, "Version", 0);
                // A missing Version reads as 0 and is rejected along with any value below V3.
                if (_version < (int)VersionToken.V3)
                {
                    Log.Warning(LogModule.Optimizer, "License load version mismatch");
                    return false;
                }

                // A missing value defaults to an empty byte array, which is then passed to
                // Decrypt.
                licenseData.Id = MyAHelper.Decrypt(RegistryHelper.ReadBinary(MyAKeyName, "Number", new byte[] { }));
                licenseData.Subscription = MyAHelper.Decrypt(RegistryHelper.ReadBinary(MyAKeyName, "Subscription", new byte[] { }));
                licenseData.LastCheckDate = MyADateToDateTime(MyAHelper.Decrypt(RegistryHelper.ReadBinary(MyAKeyName, "Last", new byte[] { })));
                licenseData.ExpirationDate = MyADateToDateTime(MyAHelper.Decrypt(RegistryHelper.ReadBinary(MyAKeyName, "Date", new byte[] { })));
                licenseData.IsBeta = MyAHelper.Decrypt(RegistryHelper.ReadBinary(MyAKeyName, "Beta", new byte[] { })) == "true";
                licenseData.Serial = MyAHelper.Decrypt(RegistryHelper.ReadBinary(MyAKeyName, "Serial", new byte[] { }));
                licenseData.UserName = MyAHelper.Decrypt(RegistryHelper.ReadBinary(MyAKeyName, "Name", new byte[] { }));
                licenseData.Email = MyAHelper.Decrypt(RegistryHelper.ReadBinary(MyAKeyName, "Adress", new byte[] { }));

                // The Product marker is decrypted with the TrialForeverMagic key rather than the
                // default key used for the other fields.
                var productMagic = MyAHelper.Decrypt(RegistryHelper.ReadBinary(MyAKeyName, "Product", new byte[] { }), TrialForeverMagic);
                // The stored license is replaced by fixed trial values that expire one month from
                // now. Check is rewritten with this device's hash so the comparison below accepts
                // the reset data.
                if (_version == (int)VersionToken.KeyReset && productMagic == "Speedup")
                {
                    // Ignore any license data and reset the trial period to one month
                    licenseData.Id = "00000-00000000";
                    licenseData.Subscription = "null";
                    licenseData.LastCheckDate = DateTime.Now;
                    licenseData.ExpirationDate = DateTime.Now.AddMonths(1);
                    licenseData.IsBeta = false;
                    licenseData.Serial = "SFW-00000-00000000";
                    licenseData.UserName = "Luke";
                    licenseData.Email = "trial.user@device.example";

                    RegistryHelper.WriteBinary(MyAKeyName, "Check", MyAHelper.Encrypt(GetDeviceCheck()));
                }

                
                // Converts V3 data, where Id held only the serial. For example, Id "12345" becomes
                // Serial "12345" and Id "12345-12345", so a Split('-')[1] on the Id yields the
                // serial again. Any subscription starting with "null" is normalized to exactly
                // "null".
                if (_version == (int)VersionToken.V3)
                {
                    licenseData.LastCheckDate = DateTime.Now;
                    licenseData.Serial = licenseData.Id;
                    licenseData.Id = $"{licenseData.Id}-{licenseData.Id}";

                    if (licenseData.Subscription.StartsWith("null"))
                    {
                        licenseData.Subscription = "null";
                    }
                }


                // On a mismatch the data is cleared but Load still returns true, so callers
                // receive empty data with a success result.
                if (!MyAHelper.Decrypt(RegistryHelper.ReadBinary(MyAKeyName, "Check", new byte[] { })).ToLowerInvariant().Equals(GetDeviceCheck()))
                {
                    Log.Warning(LogModule.Optimizer, "License load check mismatch");
                    licenseData.Clear();
                }

                // Rewrites the data, as loaded or as cleared above, in the V4 layout. Save's
                // return value is not checked.
                if (_version < (int)VersionToken.V4)
                {
                    Save(licenseData);
                }

                return true;
            }
            catch (Exception ex)
            {
                Log.Error(LogModule.Optimizer, $"Unable to load license data: {ex.Message}");
                return false;
            }
        }

    }
}
