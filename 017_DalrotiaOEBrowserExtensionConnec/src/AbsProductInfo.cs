/*
 * Reads a per-user serial value that the browser extension stored, choosing the source by browser.
 * For Chrome it gets a SQLite database path from the Chrome product info using the extension ids,
 * selects the ItemTable row keyed "aims_user_id" and returns its first value. For Firefox it reads
 * absLocalStorage.json in the default profile and returns that key. Read failures are logged as
 * warnings and yield null, as does any other browser.
 */
using System.Collections.Generic;
using System.Data.SQLite;
using System.IO;
using System.Linq;
using Dalrotia.OE.WinCore;
using Dalrotia.OE.WinCore.Interface;
using Dalrotia.OE.WinCore.Utility;
using ServiceStack.Text;

namespace Dalrotia.OE.BrowserExtensionConnector
{
    public class AbsProductInfo : IAbsProductInfo
    {
        private readonly IFirefoxProductInfo firefoxProductInfo;
        private readonly IChromeProductInfo chromeProductInfo;
        private readonly ISqLiteReader sqLiteReader;
        private readonly Lazy<ILogger> logger = new Lazy<ILogger>(LoggerFacade.GetCurrentClassLogger);

        public AbsProductInfo(IFirefoxProductInfo firefoxProductInfo, IChromeProductInfo chromeProductInfo, ISqLiteReader sqLiteReader)
        {
            this.firefoxProductInfo = firefoxProductInfo;
            this.chromeProductInfo = chromeProductInfo;
            this.sqLiteReader = sqLiteReader;
        }

        private const string SelectStatementForRandomSerialNumber = "SELECT value FROM ItemTable WHERE key = @USERID";

        /// <summary>
        /// Returns null for any browser other than Chrome and Firefox; extensionIds is used only on
        /// the Chrome path.
        /// </summary>
        public string GetRandomSerialNumber(Browser browser, List<string> extensionIds)
        {
            switch (browser)
            {
                case Browser.Chrome:
                    return GetRandomSerialNumberFromChrome(extensionIds);
                case Browser.Firefox:
                    return GetRandomSerialNumberFromFirefox();
                default:
                    return null;
            }
        }

        private string GetRandomSerialNumberFromFirefox()
        {
            var firefoxProfilePath = firefoxProductInfo.GetDefaultProfilePath();
            // With no default profile there is no file to read, so null is returned without
            // logging.
            if (firefoxProfilePath == null) return null;

            var fullPath = Path.Combine(firefoxProfilePath, "absLocalStorage.json");
            return ReadRandomSerialNumberFromJson(fullPath);
        }

        private string GetRandomSerialNumberFromChrome(List<string> extensionIds)
        {
            string randomSerialNumber = null;
            // Any failure, from the path lookup through the query, is caught, so the caller gets
            // null rather than an exception.
            try
            {
                var pathToFile = chromeProductInfo.GetPathToDataBaseFile(extensionIds);

                using (var connection = sqLiteReader.OpenConnection(pathToFile))
                {
                    using (var command = GetCommandForRandomSerialNumber(connection))
                    {
                        // First throws when the query returns no rows, and the catch turns that
                        // into a logged warning and a null result.
                        randomSerialNumber = sqLiteReader.GetValues(command, (int) Columns.Value).First();
                    }
                }
            }
            catch (System.Exception ex)
            {
                logger.Value.Warn("Not able to read randomserialnumber from chrome storage. {0}", ex.Message);
            }

            return randomSerialNumber;
        }

        /// <summary>
        /// Column index for GetValues: Value is 0, the only column the query selects.
        /// </summary>
        private enum Columns
        {
            Value
        }

        private SQLiteCommand GetCommandForRandomSerialNumber(SQLiteConnection connection)
        {
            var command = new SQLiteCommand(SelectStatementForRandomSerialNumber, connection);

            // The key is bound as a parameter, not spliced into the SQL text.
            command.Parameters.AddWithValue("@USERID", "aims_user_id");
            return command;
        }

        private string ReadRandomSerialNumberFromJson(string path)
        {
            try
            {
                var jsonFileContent =
                    JsonSerializer.DeserializeFromString(SystemIOWrapper.Instance.ReadAllText(path),
                        typeof (JsonObject)) as JsonObject;
                // The as cast and the null-conditional index give null when the content does not
                // deserialize to a JsonObject.
                return jsonFileContent?["aims_user_id"];
            }
            catch (System.Exception ex)
            {
                logger.Value.Warn("Not able to read randomserialnumber from json file. {0}", ex.Message);
            }

            return null;
        }
    }
}
