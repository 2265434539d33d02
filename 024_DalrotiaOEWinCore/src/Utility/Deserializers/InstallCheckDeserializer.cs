/*
 * Builds an InstallCheck from a JSON string. It first reads the string as a loose ServiceStack
 * JsonObject and copies its "type" field, then uses that type to decide how to read "value".
 * Uninstall-info checks get the value parsed into an InstalledAppRuleSet; every other type keeps
 * the raw string.
 */
using System;
using System.Runtime.Serialization;
using Dalrotia.OE.WinCore.Interface;
using ServiceStack.Text;

namespace Dalrotia.OE.WinCore.Utility.Deserializers
{
    public static class InstallCheckDeserializer
    {
        private static readonly Lazy<ILogger> Logger = new Lazy<ILogger>(LoggerFacade.GetCurrentClassLogger);

        public static InstallCheck DeserializeInstallCheck(string jsonInstallCheck)
        {
            try
            {
                JsonObject jsonInstallCheckObject =
                    JsonSerializer.DeserializeFromString<JsonObject>(jsonInstallCheck);

                // A JSON text that parses to nothing gives null here instead of an InstallCheck
                // with no type.
                if (jsonInstallCheckObject == null)
                {
                    return null;
                }

                var installCheck = new InstallCheck
                {
                    Type = jsonInstallCheckObject["type"]
                };

                // For these two types the value holds nested JSON. It is unescaped and parsed a
                // second time, so "userUninstallInfo" yields an InstalledAppRuleSet.
                if (installCheck.Type == "machineUninstallInfo" || installCheck.Type == "userUninstallInfo")
                {
                    string json = jsonInstallCheckObject.GetUnescaped("value");
                    installCheck.Value = JsonSerializer.DeserializeFromString<InstalledAppRuleSet>(json);
                }
                else
                {
                    installCheck.Value = jsonInstallCheckObject["value"];
                }

                return installCheck;
            }
            catch (SerializationException)
            {
                // Only SerializationException is caught here; it logs the input and falls through
                // to return null.
                Logger.Value.Warn("Failed to deserialize InstallCheck: {0}", jsonInstallCheck);
            }

            return null;
        }
    }
}
