/*
 * Declares the registry operations the core needs, addressing keys by root and subkey name strings
 * and values by key name, with Microsoft.Win32 value kinds. The boolean wow64 or tryWow64
 * parameters pick a registry view on each call, while View exposes the backend's view as a string.
 * Besides keys and values it maps between user names, SIDs and user profile keys.
 */
using System.Collections.Generic;
using Microsoft.Win32;

namespace Dalrotia.PrivacyPal.Core.BackendInterfaces
{
    public interface IRegistryBackend
    {
        bool CreateKey(string rootKeyName, string subKeyName, bool wow64 = false);

        bool KeyExists(string rootKeyName, string subKeyName, bool wow64 = false);

        bool DeleteKey(string rootKeyName, string subKeyName, bool wow64 = false);

        List<string> GetSubKeyNames(string rootKeyName, string subKeyName, bool tryWow64 = false);

        object GetValue(string keyName, string valueName, object defaultValue, bool tryWow64 = false);

        RegistryValueKind GetValueKind(string keyName, string valueName, bool tryWow64 = false);

        bool SetValue(string keyName, string valueName, object value, RegistryValueKind valueKind, bool tryWow64 = false);

        bool DeleteValue(string keyName, string valueName, bool tryWow64 = false);

        bool ValueExists(string keyName, string valueName, bool wow64 = false);

        /// <summary>
        /// The wow64 flag has no default here, so every caller must choose the view explicitly.
        /// </summary>
        bool MoveValue(string sourcePath, string destPath, string valueName, bool wow64);

        int ReadInteger(string keyName, string valueName, int defaultValue);

        /// <summary>
        /// Source and destination each take their own 64-bit flag, so one call can name a different
        /// view for each end.
        /// </summary>
        bool MoveKey(string keyName, bool key64, string newKeyName, bool newKey64, bool keepOriginalKey);

        string View { get; }

        List<string> GetAllUserSids();

        string GetSidByUserName(string userName);

        string GetUserNameBySid(string userSid);

        string GetUserProfileKeyBySid(string userSid);
        List<string> GetValueNames(string rootKeyName, string subKeyName, bool wow64 = false);
    }
}
