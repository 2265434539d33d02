/*
 * Gives registry access through key path strings: key create, exists, empty check, delete and
 * subkey listing; value get, set, move and delete; key move, export and import; and user SID
 * lookups. Most key and value calls take a wow64 flag that defaults to false, and most write calls
 * return success as a bool.
 */
using Microsoft.Win32;
using System.Collections.Generic;

namespace Dalrotia.SystemSpeedup.Core.Services.Interface
{
    public interface IRegistryBackend
    {
        bool CreateKey(string rootKeyName, string subKeyName, bool wow64 = false);
        bool KeyExists(string rootKeyName, string subKeyName, bool wow64 = false);
        bool IsKeyEmpty(string rootKeyName, string subKeyName, bool wow64 = false);
        bool DeleteKey(string rootKeyName, string subKeyName, bool wow64 = false);
        List<string> GetSubKeyNames(string rootKeyName, string subKeyName, bool wow64 = false);

        object GetValue(string keyName, string valueName, object defaultValue, bool wow64 = false);
        RegistryValueKind GetValueKind(string keyName, string valueName, bool wow64 = false);
        bool SetValue(string keyName, string valueName, object value, RegistryValueKind valueKind, bool wow64 = false);
        bool DeleteValue(string keyName, string valueName, bool wow64 = false);
        bool ValueExists(string keyName, string valueName, bool wow64 = false);
        /// <summary>
        /// Unlike the other value calls, MoveValue has no default for wow64, so callers must always
        /// pass it.
        /// </summary>
        bool MoveValue(string sourcePath, string destPath, string valueName, bool wow64);
        /// <summary>
        /// The two ReadInteger overloads take the fallback as an int or as a string, and neither
        /// takes a wow64 flag.
        /// </summary>
        int ReadInteger(string keyName, string valueName, int defaultValue);
        int ReadInteger(string keyName, string valueName, string defaultValue);

        /// <summary>
        /// MoveKey takes separate 64-bit flags for source and destination. keepOriginalKey decides
        /// whether the source key is left in place.
        /// </summary>
        bool MoveKey(string keyName, bool key64, string newKeyName, bool newKey64, bool keepOriginalKey);
        List<string> GetValueNames(string rootKeyName, string subKeyName, bool wow64 = false);

        bool ExportKey(string keyName, string fileName);
        bool ImportKey(string fileName);

        string View { get; }
        /// <summary>
        /// Converts between user names and SIDs, lists all user SIDs, and finds a user's profile
        /// key from a SID.
        /// </summary>
        string GetSidByUserName(string userName);
        string GetUserNameBySid(string userSid);
        List<string> GetAllUserSids();
        string GetUserProfileKeyBySid(string userSid);
    }
}
