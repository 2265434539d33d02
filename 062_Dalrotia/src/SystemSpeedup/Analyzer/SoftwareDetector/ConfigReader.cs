/*
 * Turns the SoftwareDetector.conf resource embedded in this assembly into ConfigEntry rules.
 * readSoftwareDetectorConf logs every embedded resource name and returns the resource's lines, and
 * ReadConfigEntries keeps only well-formed rows and maps each onto a ConfigEntry.
 */
using System.Collections.Generic;
using System.IO;
using System.Reflection;

namespace Dalrotia.SystemSpeedup.Analyzer.SoftwareDetector
{
    public static class ConfigReader
    {
        public static List<ConfigEntry> ReadConfigEntries()
        {
            var results = new List<ConfigEntry>();

            foreach (var row in readSoftwareDetectorConf())
            {
                // Blank rows and rows whose first character is '#' are skipped as comments; a '#'
                // later in a row does not count.
                if (!string.IsNullOrEmpty(row) && row.IndexOf('#') != 0)
                {
                    var split = row.Split('|');

                    // A row needs exactly three '|'-separated fields, type, alternate type and
                    // name; 'vpn|x' or 'vpn|x|y|z' is dropped silently.
                    if (split.Length == 3)
                    {
                        var entry = new ConfigEntry();

                        // The type text must match a member name exactly, case included; each
                        // mismatch sets none and a match breaks out, so 'Vpn' ends up as none
                        // while 'vpn' ends up as vpn.
                        foreach (ConfigEntry.Types t in System.Enum.GetValues(typeof(ConfigEntry.Types)))
                        {
                            if (split[0].Equals(t.ToString()))
                            {
                                entry.Type = t;
                                break;
                            }
                            entry.Type = ConfigEntry.Types.none;
                        }

                        entry.AltType = split[1];
                        entry.Name = split[2];

                        results.Add(entry);
                    }
                }
            }

            return results;
        }
        private static string[] readSoftwareDetectorConf()
        {
            var assembly = typeof (ConfigReader).Assembly;

            var allResourcesNames = assembly.GetManifestResourceNames();

            for (var i = 0; i < allResourcesNames.Length; i++)
            {
                Log.Add(allResourcesNames[i],false);        
            }

            string[] file;

            // If this resource name is absent the stream is null and the StreamReader constructor
            // throws ArgumentNullException, which propagates to the caller.
            using (Stream stream = assembly.GetManifestResourceStream("Dalrotia.SystemSpeedup.Analyzer.SoftwareDetector.SoftwareDetector.conf"))
            using (var reader = new StreamReader(stream))
            {
                // Removing carriage returns lets CRLF and LF files split alike; a trailing newline
                // leaves an empty last row, which ReadConfigEntries skips.
                file = reader.ReadToEnd().Replace("\r", "").Split('\n');
            }

            return file;
        }
    }
}
