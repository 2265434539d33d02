using System;
using Microsoft.Win32;

namespace Dalrotia.GameBooster.Core.CommonUtils
{
    public class DeviceId
    {
        const string DEVICEID_KEY = "{80b8c23c-16e0-4cd8-bbc3-cecec9a78b79}";

        /// <summary>
        /// Get device id from registry 
        /// </summary>
        /// <returns>Returns read device ID or an empty string if reading has failed</returns>
        public static string Get()
        {
            string guidRet = "";

            // Any failure, including an absent key that leaves guidKey null, is only logged, and
            // the empty string is returned.
            try
            {
                string keyGuid = DEVICEID_KEY;
                RegistryKey guidKey = Registry.ClassesRoot.OpenSubKey(keyGuid);
                guidRet = (string)guidKey.GetValue("machine");
                guidKey.Close();
            }
            catch (Exception ex)
            {
                Log.Error(LogModule.General, "reading device id failed: " + ex.Message);
            }
            return guidRet;
        }
    }
}
