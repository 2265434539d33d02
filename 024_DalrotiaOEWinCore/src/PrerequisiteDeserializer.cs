/*
 * Converts a JSON string into a PrerequisiteData. The "type" field is parsed into a
 * PrerequisiteType, and the unescaped "value" text is then read according to that type. Different
 * types give a typed data object, an OsType enum, or the raw string. A type with no case in the
 * switch keeps Value unset. Null input objects and SerializationExceptions both yield null, and
 * the exception case is also logged.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Dalrotia.OE.WinCore.Interface;
using Dalrotia.OE.WinCore.Utility;
using ServiceStack.Text;

namespace Dalrotia.OE.WinCore
{
    public static class PrerequisiteDeserializer
    {
        private static readonly Lazy<ILogger> Logger = new Lazy<ILogger>(
            LoggerFacade.GetCurrentClassLogger);

        public static PrerequisiteData DeserializePrerequisite(string jsonPrerequisite)
        {
            try
            {
                JsonObject jsonObj = JsonSerializer.DeserializeFromString<JsonObject>(jsonPrerequisite);

                if (jsonObj == null) return null;

                var prereqData = new PrerequisiteData
                {
                    Type = EnumUtils<PrerequisiteType>.Parse(jsonObj["type"], true, PrerequisiteType.Unknown)
                };
                // The value is read once, before the switch, and every case that uses it shares
                // this same unescaped text.
                var serializedValue = jsonObj.GetUnescaped("value");

                switch (prereqData.Type)
                {
                    case PrerequisiteType.Application:
                        prereqData.Value = JsonSerializer.DeserializeFromString<ApplicationPrerequisiteValueData>(serializedValue);
                        break;
                    case PrerequisiteType.OsType:
                        // No default is passed here, so how a string that is not an OsType is
                        // handled depends on EnumUtils.
                        prereqData.Value = EnumUtils<OsType>.Parse(serializedValue, true);
                        break;
                    case PrerequisiteType.OsVersion:
                        prereqData.Value = JsonSerializer.DeserializeFromString<OsVersionPrerequisiteValueData>(serializedValue);
                        break;

                    // Browser and DefaultBrowser share one form, a JSON list of Browser wrapped in
                    // BrowserPrerequisiteValueData.
                    case PrerequisiteType.Browser:
                    case PrerequisiteType.DefaultBrowser:
                        prereqData.Value = new BrowserPrerequisiteValueData(JsonSerializer.DeserializeFromString<List<Browser>>(serializedValue));
                        break;
                    case PrerequisiteType.AllServiceModelsOfType:
                        // This type keeps the raw value text without parsing it further.
                        prereqData.Value = serializedValue;
                        break;
                }

                return prereqData;
            }
            catch (SerializationException)
            {
                // The whole input string is logged, and null is returned in place of partial data.
                Logger.Value.Warn("Failed to deserialize PrerequisiteData: {0}", jsonPrerequisite);
                return null;
            }
        }
    }
}
