namespace Dalrotia.SystemSpeedup.Core.Host.Library.WinServices
{
    using System;
    using System.Collections.Generic;
    using Dalrotia.SystemSpeedup.Core.Common.Library;
    using Dalrotia.SystemSpeedup.Core.Services.Interface;
    using SpeedupInterface = Dalrotia.SystemSpeedup.Core.Services.Interface;

    /// <summary>
    /// Parses the csv file which contains the configuration for profiles. Creates a list of strings starting
    /// with the name of the profile. The names are separated with ';' and from the second character are
    /// the services contained by the profile. Each service is separated with ';'. Undocumented feature in the csv
    /// is that if a service is excluded the starting service is '-'.
    /// </summary>
    class BoostProfileDefinitionParser
    {

        /// <summary>
        /// Contains all the data for a profile.
        /// </summary>
        class Profile
        {
            public string Name;
            public List<string> include = new List<string>();
            public List<string> service = new List<string>();

            /// <summary>
            /// The column argument is not stored.
            /// </summary>
            public Profile(int column, string name)
            {
                Name = name;
            }

            /// <summary>
            /// Return a string containing the most useful information.
            /// </summary>
            /// <returns>The name of the profile and all the services it contains separated by ';'.</returns>
            public override string ToString()
            {
                string retVal = Name;
                for (int i = 0; i < service.Count; i++)
                {
                    // include and service are filled in step for every kept row, so the same index
                    // refers to the same row.
                    if ("Y".Equals(include[i]))
                    {
                        retVal = retVal + ';' + service[i];
                    }
                }
                return retVal;
            }
        }

        SpeedupInterface.IDefinitionFileLoader loader;
        IServiceSettingsManager settings;
        private string UILanguage;
        private int profileStartColumn = 0;
        private int serviceNamesColumn = 0;
        private int regKeyColumn = 0;
        private int notOnOsColumn = 0;
        List<Profile> profiles;


        public BoostProfileDefinitionParser (SpeedupInterface.IDefinitionFileLoader loader, IServiceSettingsManager settings,  string UILanguage)
        {
            this.loader = loader;
            this.settings = settings;
            this.UILanguage = UILanguage;
        }

        /// <summary>
        /// Loads the csv file, then parses it to create list of profiles, each profile containing services.
        /// </summary>
        /// <param name="SdfFileName">Name of the csv file.</param>
        /// <param name="CsvFileName">Full path of the csv file.</param>
        /// <returns>An array of strings, each containing a profile</returns>
        public string[] LoadProfileTable(string SdfFileName, string CsvFileName)
        {
            string data = "";
            loader.Load(ref data, SdfFileName, CsvFileName);
            // CR characters are removed so CRLF and LF files split the same way. Line 0 must be
            // the header.
            string[] lines = data.Replace("\r", "").Split('\n');

            // FindProfiles must run first because it sets the column indexes the other two steps
            // read.
            FindProfiles(lines[0]);
            InitProfiles(lines);
            LoadSettings(lines);

            string[] result = new string[profiles.Count];
            for (int i = 0; i < result.Length; i++)
            {
                result[i] = profiles[i].ToString();
            }

            return result;
        }

        /// <summary>
        /// Returns true when the NotOnOS cell excludes the current OS. A "Name++" entry excludes
        /// that version and every later one. A plain name excludes only that version. Rows marked
        /// Chinese are also dropped when the UI language contains "zh-".
        /// </summary>
        private bool Excluded( string line )
        {
            //string line: "Chinese", "XP++" or "XP,Vista"
            string[] items = line.Split(',');
            WinVersion current = GlobalFunctions.GetWinVersion();

            foreach (var item in items)
            {
                var lower = item.ToLowerInvariant().Trim();
                if (lower.EndsWith("++"))
                {
                    lower = lower.Substring(0, lower.Length - 2);

                    var allValues = Enum.GetValues(typeof(WinVersion));

                    for ( var i = 0; i < allValues.Length; i++)
                    {
                        if (lower.Equals(allValues.GetValue(i).ToString().ToLowerInvariant()))
                        {
                            // The first matching "++" token decides the result, even when it is
                            // false. Later tokens are not checked.
                            return ((int)current >= (int)allValues.GetValue(i));
                        }
                    }
                }
                else if (lower.Equals(current.ToString().ToLowerInvariant()))
                {
                    // fallback to simple comparison string
                    return true;
                }
            }

            bool result = UILanguage.ToLowerInvariant().Contains("zh-") && line.ToLowerInvariant().Contains("chinese");
            Log.Verbose(LogModule.WinServiceLog, "Service excluded: " + result + " (" + line + ")");
            return result;
        }

        /// <summary>
        /// Parses the services from the file.
        /// </summary>
        /// <param name="lines">All the content of the csv file, separated into lines.</param>
        private void InitProfiles(string[] lines)
        {
            // note that there should be 18 items in every line until to "Registry-Setting"
            // since Boost View-2.4 added more setting in csv file
            for (int i = 1; i < lines.Length; i++)
            {
                string[] items = lines[i].Split(';');

                // Rows too short to hold the NotOnOS cell are skipped. A trailing empty line splits
                // into a single cell.
                if (items.Length > notOnOsColumn)
                {
                    if (!Excluded(items[notOnOsColumn]))
                    {
                        for (int j = 0; j < profiles.Count; j++)
                        {
                            // Profile columns are assumed to be contiguous, starting at the first
                            // "Mode" column.
                            string include = items[profileStartColumn + j];
                            profiles[j].include.Add(include);
                        }

                        string serviceName = items[serviceNamesColumn];
                        string regKey = items[regKeyColumn];
                        foreach (Profile profile in profiles)
                        {
                            profile.service.Add(serviceName);
                        }
                    }
                    else
                    {
                        Log.Info(LogModule.WinServiceLog, "Excluding service " + items[serviceNamesColumn] + " because of " + items[notOnOsColumn], false);
                    }
                }
            }
        }

        /// <summary>
        /// Loads settings
        /// </summary>
        /// <param name="lines">All the content of the csv file, separated into lines.</param>
        private void LoadSettings(string[] lines)
        {

            // Service names are matched ignoring case. A repeated service name makes Add throw,
            // and excluded rows still get an entry here.
            Dictionary<string, string> serviceRegValues = new Dictionary<string, string>(StringComparer.InvariantCultureIgnoreCase);
            for (int i = 1; i < lines.Length; i++)
            {
                string[] items = lines[i].Split(';');
                if (items.Length > Math.Max(regKeyColumn, serviceNamesColumn))
                {
                    serviceRegValues.Add(items[serviceNamesColumn], items[regKeyColumn]);
                }
            }

            settings.ServiceRegValues = serviceRegValues;
        }

        /// <summary>
        /// Parses the first line for profile definitions
        /// </summary>
        /// <param name="line">The first line of the csv file.</param>
        private void FindProfiles(string line)
        {
            profiles = new List<Profile>();
            string[] parts = line.Split(';');

            for (int i = 0; i < parts.Length; i++)
            {
                // Any header cell containing "Mode" starts a profile. Only the first such column
                // is recorded as the start.
                if (parts[i].Contains("Mode"))
                {
                    profiles.Add(new Profile(i, parts[i]));
                    if (profileStartColumn == 0)
                    {
                        profileStartColumn = i;
                    }
                }
                else if (parts[i].Equals("OsServiceName"))
                {
                    serviceNamesColumn = i;
                }
                else if (parts[i].Equals("Registry-Setting"))
                {
                    regKeyColumn = i;
                }
                else if (parts[i].Equals("NotOnOS"))
                {
                    notOnOsColumn = i;
                }
            }
        }
    }
}
