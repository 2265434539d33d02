/*
 * Converts a JSON string into an InstallCheck with ServiceStack.Text by reading its "type" and
 * "value" fields. For the two uninstall-info types, the value is parsed again into an
 * InstalledAppRuleSet. For any other type, it stays a plain string. Input that deserializes to
 * null also yields null, and a SerializationException is logged as a warning and yields null.
 */
using System;
using System.Runtime.Serialization;
using Dalrotia.OE.WinCore.Interface;
using Dalrotia.OE.WinCore.Utility;
using ServiceStack.Text;

namespace Dalrotia.OE.WinCore
{
    public class InstallCheckDeserializer
    {
        /// <summary>
        /// The logger is created on the first access to Value, not when the class loads.
        /// </summary>
        private static readonly Lazy<ILogger> Logger = new Lazy<ILogger>(LoggerFacade.GetCurrentClassLogger);

        public static InstallCheck DeserializeInstallCheck(string jsonInstallCheck)
        {
            try
            {
                JsonObject jsonObj = JsonSerializer.DeserializeFromString<JsonObject>(jsonInstallCheck);

                if (jsonObj == null) return null;

                var installCheck = new InstallCheck
                {
                    Type = jsonObj["type"]
                };

                if (installCheck.Type == "machineUninstallInfo"
                    || installCheck.Type == "userUninstallInfo")
                {
                    // The value is read unescaped so that it can be passed back to the
                    // deserializer as JSON text.
                    var serializedInstalledAppRuleSet = jsonObj.GetUnescaped("value");
                    installCheck.Value = JsonSerializer.DeserializeFromString<InstalledAppRuleSet>(serializedInstalledAppRuleSet);
                }
                else installCheck.Value = jsonObj["value"];

                return installCheck;
            }
            catch (SerializationException)
            {
                // Only SerializationException is caught here, and any other exception reaches the
                // caller.
                Logger.Value.Warn("Failed to deserialize InstallCheck: {0}", jsonInstallCheck);
                return null;
            }
        }
    }
}
