/*
 * Reports which software categories appear among installed programs as a map from category name to
 * "0" or "1". DetectSoftware seeds every ConfigEntry category except none with "0", collects
 * installed display names from RegistryReader, and marks a category "1" when any name contains a
 * rule's text.
 */
using System.Collections.Generic;
using System.Linq;

namespace Dalrotia.SystemSpeedup.Analyzer.SoftwareDetector
{
    public static class StringExtensions
    {
        public static bool CaseInsensitiveContains(this string text, string value,
            System.StringComparison stringComparison = System.StringComparison.CurrentCultureIgnoreCase)
        {
            // By default the comparison ignores case under the current culture; an empty value
            // matches any text, because IndexOf then returns 0.
            return text.IndexOf(value, stringComparison) >= 0;
        }
    }


    static class SoftwareDetector
    {
        public static Dictionary<string, string> DetectSoftware()
        {
            var result = new Dictionary<string, string>();

            Log.Add("SoftwareDetector detect", false);

            try
            {
                foreach (ConfigEntry.Types t in System.Enum.GetValues(typeof(ConfigEntry.Types)))
                {
                    result.Add(t.ToString(), "0");
                }

                result.Remove(ConfigEntry.Types.none.ToString());

                var software = RegistryReader.CollectSoftwareFromRegistry();

                foreach (var ce in ConfigReader.ReadConfigEntries())
                {
                    // A rule matches as a substring, so a rule name of 'VPN' matches 'Some VPN
                    // Client'.
                    var found = software.Any(s => s.Name.CaseInsensitiveContains(ce.Name));

                    if (found)
                    {
                        if (!string.IsNullOrEmpty(ce.AltType))
                        {
                            // The alternate type becomes its own key, added here if absent, so the
                            // result can hold keys beyond the enum names.
                            result[ce.AltType] = "1";
                        }

                        foreach (ConfigEntry.Types t in System.Enum.GetValues(typeof(ConfigEntry.Types)))
                        {
                            // A rule whose type is none writes a 'none' key back in, even though
                            // it was removed above.
                            if (ce.Type == t)
                            {
                                result[t.ToString()] = "1";
                            }
                        }
                    }
                }

            }
            catch (System.Exception ex)
            {
                // Values set before the failure are kept; for example, if reading the config
                // throws, every category stays "0" and is still logged and returned.
                Log.Add("SoftwareDetector error: " + ex.Message, false);
            }

            foreach (var r in result)
            {
                Log.Add("SoftwareDetector: " + r.Key + " -> " + r.Value, false);
            }

            Log.Add("SoftwareDetector detect done", false);

            return result;
        }
    }
}
