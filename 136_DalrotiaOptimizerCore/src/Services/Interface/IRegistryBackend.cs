/*
 * Registry abstraction that addresses keys either by root and subkey names or by a single key
 * name, with a wow64 flag on many calls. It covers creating, checking and deleting keys and
 * values, moving them, integer reads, and lookups between user names, SIDs and profile keys.
 */
using System.Collections.Generic;
using Microsoft.Win32;

namespace Dalrotia.Optimizer.Core.Services.Interface
{
    public interface IRegistryBackend
    {
        bool CreateKey(string rootKeyName, string subKeyName, bool wow64 = false);
        bool KeyExists(string rootKeyName, string subKeyName, bool wow64 = false);
        bool DeleteKey(string rootKeyName, string subKeyName, bool wow64 = false);
        List<string> GetSubKeyNames(string rootKeyName, string subKeyName, bool wow64 = false);

        object GetValue(string keyName, string valueName, object defaultValue, bool wow64 = false);
        RegistryValueKind GetValueKind(string keyName, string valueName, bool wow64 = false);
        /// <summary>
        /// The value kind defaults to RegistryValueKind.Unknown when omitted.
        /// </summary>
        bool SetValue(string keyName, string valueName, object value, RegistryValueKind valueKind = RegistryValueKind.Unknown, bool wow64 = false);
        bool DeleteValue(string keyName, string valueName, bool wow64 = false);
        bool ValueExists(string keyName, string valueName, bool wow64 = false);
        /// <summary>
        /// Unlike the other value calls, the wow64 flag here has no default and must be passed.
        /// </summary>
        bool MoveValue(string sourcePath, string destPath, string valueName, bool wow64);
        /// <summary>
        /// The two ReadInteger overloads differ only in whether the default is an int or a string,
        /// and neither takes a wow64 flag.
        /// </summary>
        int ReadInteger(string keyName, string valueName, int defaultValue);
        int ReadInteger(string keyName, string valueName, string defaultValue);
        /// <summary>
        /// MoveKey takes separate 64-bit flags for the source and destination keys, and a flag for
        /// keeping the original key.
        /// </summary>
        bool MoveKey(string keyName, bool key64, string newKeyName, bool newKey64, bool keepOriginalKey);
        List<string> GetValueNames(string rootKeyName, string subKeyName, bool wow64 = false);
        string View { get; }
        string GetSidByUserName(string userName);
        string GetUserNameBySid(string userSid);
        List<string> GetAllUserSids();
        string GetUserProfileKeyBySid(string userSid);
    }
}
