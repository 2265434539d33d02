/*
 * Keeps one token string as a named property in a DataStorage settings file. Each factory binds
 * its own fixed property name to the default settings file in the application data directory. The
 * four token kinds therefore share one file but use separate entries, and save, load and delete
 * act only on that entry.
 */
using Dalrotia.OE.WinCore.Interface;
using Dalrotia.OE.WinCore.Utility;

namespace Dalrotia.OE.WinCore
{
    public class FileTokenStorage : Interface.ITokenStorage
    {
        private readonly string propertyName;
        private readonly DataStorage dataStorage;

        private FileTokenStorage(string propertyName)
            : this(OeProductInfo.Instance.MakeFullPathInAppDataDirectory(DataStorage.DefaultSettingsFileName), propertyName)
        {
        }

        /// <summary>
        /// Takes an explicit storage path, so internal callers can use a file other than the
        /// default settings file.
        /// </summary>
        internal FileTokenStorage(string storagePath, string propertyName)
        {
            dataStorage = new DataStorage(storagePath);
            this.propertyName = propertyName;
        }

        public static Interface.ITokenStorage CreateCustomKitTokenStorage()
        {
            return new FileTokenStorage("customKitToken");
        }

        public static Interface.ITokenStorage CreateBackendTokenStorage()
        {
            return new FileTokenStorage("token");
        }

        public static Interface.ITokenStorage CreateBackendAnonymousTokenStorage()
        {
            return new FileTokenStorage("anonymoustoken");
        }

        public static Interface.ITokenStorage CreateOAuthTokenStorage()
        {
            return new FileTokenStorage("oAuthAccessToken");
        }

        public void SaveToken(string tokenToSave)
        {
            dataStorage.SetApplicationProperty(propertyName, tokenToSave);
        }

        public string LoadToken()
        {
            return dataStorage.GetApplicationProperty(propertyName);
        }

        public void DeleteToken()
        {
            dataStorage.DeleteApplicationProperty(propertyName);
        }
    }
}
