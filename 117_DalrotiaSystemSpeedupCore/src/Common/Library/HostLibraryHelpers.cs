// Library helpers the SystemSpeedup host (095) and UI call and no first-commit SystemSpeedup file declares, written from their callers.
using System;
using System.Security.Cryptography;
using System.Text;
using Microsoft.Win32;

namespace Dalrotia.SystemSpeedup.Core.Common.Library
{
    /// <summary>The licence store's values: UTF-8 text protected for this machine (DPAPI, optional extra entropy); empty data reads as "".</summary>
    public static class MyAHelper
    {
        private static readonly byte[] Entropy = Encoding.UTF8.GetBytes("Dalrotia.SystemSpeedup.MyA");

        private static byte[] EntropyFor(byte[] key) => key ?? Entropy;

        public static byte[] Encrypt(string value, byte[] key = null) =>
            ProtectedData.Protect(Encoding.UTF8.GetBytes(value ?? ""), EntropyFor(key), DataProtectionScope.LocalMachine);

        public static string Decrypt(byte[] data, byte[] key = null)
        {
            try
            {
                return data == null || data.Length == 0 ? string.Empty : Encoding.UTF8.GetString(ProtectedData.Unprotect(data, EntropyFor(key), DataProtectionScope.LocalMachine));
            }
            catch (CryptographicException) { return string.Empty; }
        }

        /// <summary>The serial as stored, or "" when it is not one (empty, or other than letters, digits and dashes).</summary>
        public static string ValidateSerial(string serial)
        {
            serial = (serial ?? "").Trim();
            return serial.Length > 0 && System.Linq.Enumerable.All(serial, c => char.IsLetterOrDigit(c) || c == '-') ? serial : string.Empty;
        }
    }
}

namespace Dalrotia.Optimizer.Common.Tools
{
    /// <summary>The machine id the installer stores under HKCR\{80b8c23c-...}\machine; empty when absent.</summary>
    public static class DeviceId
    {
        public static string Get()
        {
            try
            {
                using (var key = Registry.ClassesRoot.OpenSubKey("{80b8c23c-16e0-4cd8-bbc3-cecec9a78b79}"))
                    return key?.GetValue("machine") as string ?? string.Empty;
            }
            catch (Exception) { return string.Empty; }
        }
    }
}
