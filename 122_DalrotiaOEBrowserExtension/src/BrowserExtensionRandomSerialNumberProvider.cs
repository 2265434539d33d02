/*
 * Looks up a value stored under the key aims_user_id by a browser extension, for Firefox or
 * Chrome. Firefox is read from a JSON file in the default profile, preferring the extension's own
 * storage.js and falling back to absLocalStorage.json. Chrome is read from an SQLite database
 * whose path the injected Chrome info supplies. Every failure path, including a missing profile,
 * an unreadable file or an empty query result, ends as null, and read errors are logged as
 * warnings.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Data.SQLite;
using System.IO;
using System.Linq;
using Dalrotia.OE.WinCore;
using Dalrotia.OE.WinCore.Interface;
using Dalrotia.OE.WinCore.Utility;
using ServiceStack.Text;

namespace Dalrotia.OE.BrowserExtension
{
    [Export(typeof(IBrowserExtensionRandomSerialNumberProvider))]
    public class BrowserExtensionRandomSerialNumberProvider : IBrowserExtensionRandomSerialNumberProvider
    {
        private const string SelectStatementForRandomSerialNumber =
            "SELECT value FROM ItemTable WHERE key = @USERID";

        private readonly IFirefoxInfo firefoxInfo;
        private readonly IChromeInfo chromeInfo;
        private readonly ISqLiteReader sqLiteReader;
        private readonly WinCore.Lazy<ILogger> logger = new WinCore.Lazy<ILogger>(LoggerFacade.GetCurrentClassLogger);

        [ImportingConstructor]
        public BrowserExtensionRandomSerialNumberProvider(
            IFirefoxInfo firefoxInfo, IChromeInfo chromeInfo, 
            ISqLiteReader sqLiteReader)
        {
            this.firefoxInfo = firefoxInfo;
            this.chromeInfo = chromeInfo;
            this.sqLiteReader = sqLiteReader;
        }

        public string GetRandomSerialNumber(Browser browser, string extensionId)
        {
            // Any browser other than Firefox or Chrome falls through to null.
            if (browser == Browser.Firefox)
            {
                return GetRandomSerialNumberFromFirefox(extensionId);
            }

            if (browser == Browser.Chrome)
            {
                return GetRandomSerialNumberFromChrome(extensionId);
            }

            return null;
        }

        private string GetRandomSerialNumberFromFirefox(string extensionId)
        {
            string profilePath = firefoxInfo.GetDefaultProfilePath();
            // Without a default Firefox profile there is nowhere to look, so null is returned.
            if (profilePath == null)
            {
                return null;
            }

            string localStoragePath =
                Path.Combine(profilePath, $"browser-extension-data\\{extensionId}\\storage.js");

            // The fallback file is not checked for existence; if it is absent, the read in
            // ReadRandomSerialNumberFromJson throws and the error becomes null.
            string path = File.Exists(localStoragePath)
                ? localStoragePath
                : Path.Combine(profilePath, "absLocalStorage.json");

            return ReadRandomSerialNumberFromJson(path);
        }

        private string GetRandomSerialNumberFromChrome(string extensionId)
        {
            try
            {
                string pathToDataBaseFile = chromeInfo.GetPathToDataBaseFile(extensionId);
                // The connection and the command are both disposed when the block exits, including
                // when an exception is thrown.
                using (SQLiteConnection connection = sqLiteReader.OpenConnection(pathToDataBaseFile))
                using (SQLiteCommand commandForRandomSerialNumber =
                    GetCommandForRandomSerialNumber(connection))
                {
                    IEnumerable<string> randomSerialNumbers =
                        sqLiteReader.GetValues(commandForRandomSerialNumber);

                    // First throws when the query returns no rows, and the catch below turns that
                    // into null.
                    return randomSerialNumbers.First();
                }
            }
            catch (Exception ex)
            {
                logger.Value.Warn("Not able to read randomserialnumber from chrome storage. {0}", ex.Message);
                return null;
            }
        }

        private SQLiteCommand GetCommandForRandomSerialNumber(SQLiteConnection connection)
        {
            var command = new SQLiteCommand(SelectStatementForRandomSerialNumber, connection);
            command.Parameters.AddWithValue("@USERID", "aims_user_id");
            return command;
        }

        private string ReadRandomSerialNumberFromJson(string path)
        {
            try
            {
                var isbManager = SystemIOWrapper.Instance.ReadAllText(path);
                var obj = JsonSerializer.DeserializeFromString<JsonObject>(isbManager);

                // A null deserialization result yields null instead of throwing.
                return obj?["aims_user_id"];
            }
            catch (Exception ex)
            {
                logger.Value.Warn("Not able to read randomserialnumber from json file. {0}", ex.Message);
                return null;
            }
        }
    }
}
