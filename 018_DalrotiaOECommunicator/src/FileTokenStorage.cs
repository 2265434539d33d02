/*
 * Stores tokens as named properties in a settings-file-backed DataStorage, either per user (keyed
 * by user id) or at application level when the user id is null. Each instance is bound to a single
 * property name, picked by its factory method. The custom kit instance also moves an
 * application-level token into the user's entry the first time that user loads with no token of
 * their own. GetFirstUserIdWithToken scans every known user SID for that same property.
 */
using Dalrotia.OE.WinCore;
using System.Collections.Generic;

namespace Dalrotia.OE.Communicator
{
    public class FileTokenStorage : ITokenStorage
    {
        private readonly string propertyName;
        private readonly bool useApplicationStorageAsFallback;
        readonly DataStorage dataStorage;

        /// <summary>
        /// Uses the default settings file in the app data directory; the internal constructor
        /// accepts any storage path instead.
        /// </summary>
        private FileTokenStorage(string propertyName, bool useApplicationStorageAsFallback)
            : this(OeProductInfo.Instance.MakeFullPathInAppDataDirectory(DataStorage.DefaultSettingsFileName), propertyName, useApplicationStorageAsFallback)
        {
        }

        internal FileTokenStorage(string storagePath, string propertyName, bool useApplicationStorageAsFallback)
        {
            this.dataStorage = new DataStorage(storagePath);
            this.propertyName = propertyName;
            this.useApplicationStorageAsFallback = useApplicationStorageAsFallback;
        }

        public static ITokenStorage CreateCustomKitTokenStorage()
        {
            // Fallback is on, so LoadUserToken can migrate an application-level token to the
            // requesting user.
            return new FileTokenStorage("customKitToken", true);
        }

        public static ITokenStorage CreateBackendTokenStorage()
        {
            return new FileTokenStorage("token", false);
        }

        public void SaveUserToken(string userId, string tokenToSave)
        {
            // A null user id writes the application-level property, which is what the fallback in
            // LoadUserToken later reads.
            if( userId == null )
            {
                this.dataStorage.SetApplicationProperty(this.propertyName, tokenToSave);
            }
            else
            {
                this.dataStorage.SetUserProperty(userId, this.propertyName, tokenToSave);
            }
        }

        public string LoadUserToken(string userId)
        {
            string result = this.dataStorage.GetUserProperty(userId, this.propertyName);
            
            // This code is used for migration if the current user has no token saved, but an application token exists.
            // If this is the case we assign the application token to the current user as well and delete the application token.
            if( result == null && this.useApplicationStorageAsFallback )
            {
                result = this.dataStorage.GetApplicationProperty(this.propertyName);
                
                if( result != null )
                {
                    // The user copy is written before the application copy is deleted, so later
                    // loads find the token under this user, and no other user can migrate the same
                    // token afterwards.
                    this.dataStorage.SetUserProperty(userId, this.propertyName, result);
                    this.dataStorage.DeleteApplicationProperty(this.propertyName);
                }
            }

            return result;
        }

        public void DeleteUserToken(string userId)
        {
            this.dataStorage.DeleteUserProperty(userId, this.propertyName);
        }

        public string GetFirstUserIdWithToken()
        {
            List<string> knownUserSids = this.dataStorage.GetAllUserSids();
            foreach( string sid in knownUserSids )
            {
                // An empty token counts as absent, so a user whose token was saved as an empty
                // string is skipped.
                if( !string.IsNullOrEmpty(this.dataStorage.GetUserProperty(sid, this.propertyName)) )
                {
                    return sid;
                }
            }

            // Reached when the SID list is empty or no user has a non-empty token.
            return null;
        }
    }
}
