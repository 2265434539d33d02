/*
 * Declares string storage at two scopes, per user (keyed by user ID) and application-wide, with
 * set, get and delete at each scope, plus a listing of all user SIDs.
 */
using System.Collections.Generic;

namespace Dalrotia.OE.WinCore
{
    public interface IDataStorage
    {
        void SetUserProperty(string userId, string propertyName, string value);
        void SetApplicationProperty(string propertyName, string value);
        string GetUserProperty(string userId, string propertyName);
        string GetApplicationProperty(string propertyName);
        void DeleteUserProperty(string userId, string propertyName);
        void DeleteApplicationProperty(string propertyName);
        /// <summary>
        /// Entries form a named multi-value list inside a user property, and their values are
        /// added, removed and listed one at a time.
        /// </summary>
        void AddUserPropertyEntry(string userId, string propertyName, string entryName, string value);
        void RemoveUserPropertyEntry(string userId, string propertyName, string entryName, string value);
        List<string> GetAllUserPropertyEntries(string userId, string propertyName, string entryName);
        List<string> GetAllUserSids();
    }
}
