/*
 * Reads a semicolon-separated table, from an SDF container or from a side file named with ".clear"
 * appended, and turns it into one line per profile listing the services that profile includes.
 * LoadProfileTable drives the parse. FindProfiles reads the header row, sets the column positions
 * and creates a Profile per mode column. InitProfiles then walks the data rows to fill each
 * Profile's parallel lists, and LoadSettings hands a service-to-registry-value map to the settings
 * manager. The column fields are shared state written by FindProfiles, so it must run before the
 * other two.
 */
using Dalrotia.Optimizer.Common.Tools;
using Dalrotia.SystemSpeedup.Core.Common.Library;
using Log = Dalrotia.SystemSpeedup.Core.Common.Library.Log;
using LogModule = Dalrotia.SystemSpeedup.Core.Common.Library.LogModule;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization.Json;
using System.ServiceProcess;

namespace Dalrotia.SystemSpeedup.Core.Host.Library.WinServices
{
    class BoostProfileDefinitionParser
    {
        private IServiceSettingsManager settings; 
        private String UILanguage;
        private int profileStartColumn = 0;
        private int serviceNamesColumn = 0;
        private int regKeyColumn = 0;
        private int notOnOsColumn = 0;
        private List<Profile> profiles;

        public BoostProfileDefinitionParser (IServiceSettingsManager settings, string UILanguage)
        {
            this.settings = settings;
            this.UILanguage = UILanguage;
        }


        /// <summary>
        /// Puts the text of section from filename into content. For a name ending in .sdf it first
        /// uses a file named filename plus ".clear" in the current directory if one exists; any I/O
        /// error there is swallowed and the native loader is used instead. The loader's UTF-16
        /// result is copied into a managed string before Unload releases it, so that order must be
        /// kept. Returns false, leaving content unchanged, when the loader fails.
        /// </summary>
        bool LoadSdf( ref string content, string filename, string section )
        {
            try
            {
                if ( filename.EndsWith( ".sdf" ) )
                {
                    string filename_clear = Path.Combine( Directory.GetCurrentDirectory(), filename + ".clear" );
                    if ( File.Exists( filename_clear ) )
                    {
                        content = File.ReadAllText( filename_clear );
                        return true;
                    }
                }
            }
            catch ( Exception )
            {
                //ignore!
            }

            IntPtr unmanagedPointer;
            if ( !Dalrotia.Optimizer.Common.Native.ApiSdfLoader.SdfLoaderV1Load( filename, section, out unmanagedPointer ) )
                return false;
            content = System.Runtime.InteropServices.Marshal.PtrToStringUni( unmanagedPointer );
            Dalrotia.Optimizer.Common.Native.ApiSdfLoader.SdfLoaderV1Unload();
            return true;
        }


        public string[] LoadProfileTable(String SdfFileName, String CsvFileName)
        {
            // Load SDF File
            String content = "";
            // When loading fails, content stays empty: lines holds a single empty string, no
            // profiles are found and an empty array is returned.
            LoadSdf(ref content, SdfFileName, CsvFileName);

            // Carriage returns are dropped so CRLF and LF files split into the same rows; row 0 is
            // the header.
            String[] lines = content.Replace("\r","").Split('\n');
            FindProfiles(lines[0]);
            InitProfiles(lines);
            LoadSettings(lines);

            string[] res = new string[profiles.Count];
            for (int i = 0; i < res.Length; i++)
            {
                res[i] = profiles[i].ToString();
            }

            return res;
        }


        /// <summary>
        /// Decides whether a row's NotOnOS cell rules the service out on this machine. The cell is
        /// a comma list of case-insensitive WinVersion enum names. A plain token excludes the
        /// service when it names the running OS. A token ending in "++" means that version or
        /// later: the first such token matching an enum name settles the result at once, true when
        /// osVer &gt;= that version and false otherwise. Unmatched "++" tokens are skipped. If no
        /// token decides, the row is excluded only when the UI language contains "zh-" and the cell
        /// mentions "chinese".
        /// </summary>
        bool Excluded(String line)
        {
            String[] notOnOsService = line.Split(',');

            WinVersion osVer = GlobalFunctions.GetWinVersion();

            foreach (String str in notOnOsService)
            {
                bool onAndLater = false;
                var tmpMatchString = str.ToLowerInvariant().Trim();
                if (tmpMatchString.EndsWith("++"))
                {
                    onAndLater = true;
                    tmpMatchString = tmpMatchString.Substring(0, tmpMatchString.Length - 2);
                }
                if (onAndLater)
                {
                    foreach(WinVersion ver in Enum.GetValues(typeof(WinVersion)))
                    {
                        if (tmpMatchString.Equals(ver.ToString().ToLowerInvariant()))
                        {
                            return (osVer >= ver);
                        }
                    }
                    continue;
                }

                if (tmpMatchString.Equals(((WinVersion)osVer).ToString().ToLowerInvariant()))
                {
                    return true;
                }
            }

            bool chineseExcluded = UILanguage.ToLowerInvariant().Contains("zh-") && line.ToLowerInvariant().Contains("chinese");
            Log.Verbose(LogModule.LogModuleServices, "Service excluded: " + chineseExcluded.ToString() + " (" + line + ")");

            return chineseExcluded;
        }


        /// <summary>
        /// Adds one entry per kept row, in row order, to every Profile, so include[i] and
        /// service[i] describe the same service. Rows too short to reach the NotOnOS column and
        /// rows that Excluded rejects are skipped. Excluded rows still reach LoadSettings, which
        /// reads the rows on its own.
        /// </summary>
        private void InitProfiles(String[] lines)
        {
            for (int row = 1; row < lines.Length; row++)
            {
                String[] cvsRow = lines[row].Split(';');

                if (cvsRow.Length <= notOnOsColumn)
                {
                    continue;
                }

                if (Excluded(cvsRow[notOnOsColumn]))
                { 
                    Log.Info(LogModule.LogModuleServices, "Excluding service " + cvsRow[serviceNamesColumn] + " because of " + cvsRow[notOnOsColumn]);
                    continue;
                }

                for (int p = 0; p < profiles.Count; p++)
				{
                    // Profile p's cell is at profileStartColumn + p, which relies on the mode
                    // columns being adjacent in the header.
                    String tmp = cvsRow[profileStartColumn + p];
					profiles[p].include.Add(tmp);
				}

                String serviceName = cvsRow[serviceNamesColumn];
                String regKey = cvsRow[regKeyColumn];

                foreach (Profile profile in profiles)
                {
                    profile.service.Add(serviceName);
                }
            }
        }


        /// <summary>
        /// Maps each row's OsServiceName cell to its Registry-Setting cell, with case-insensitive
        /// keys, and replaces settings.ServiceRegValues with the result. Rows shorter than either
        /// column are skipped, and a service name that appears twice makes Add throw.
        /// </summary>
        private void LoadSettings(String[] lines)
        {
            Dictionary<string,string> dict = new Dictionary<string,string>( StringComparer.InvariantCultureIgnoreCase );
            for ( int row = 1; row < lines.Length; row++ )
            {
                String[] cvsRow = lines[row].Split( ';' );

                if ( cvsRow.Length <= Math.Max( regKeyColumn, serviceNamesColumn ) )
                {
                    continue;
                }
                dict.Add( cvsRow[serviceNamesColumn], cvsRow[regKeyColumn] );
            }
            settings.ServiceRegValues = dict;
        }


        private void FindProfiles(String line)
        {
            profiles = new List<Profile>();

            String[] row = line.Split(';');

            for (int i = 0; i < row.Length; i++)
            {
                if (row[i].Contains("Mode"))
                {
                    profiles.Add(new Profile(i, row[i]));

                    if (profileStartColumn == 0)
                        profileStartColumn = i;
                }
                else if (row[i].Equals("OsServiceName"))
                {
                    serviceNamesColumn = i;
                }
                else if (row[i].Equals("Registry-Setting"))
                {
                    regKeyColumn = i;
                }
                else if (row[i].Equals("NotOnOS"))
                {
                    notOnOsColumn = i;
                }
            }
        }



        class Profile
        {
            public String Name = null;
            public List<String> include = new List<string>();
            public List<string> service = new List<string>();


            public Profile(int column, String name)
            {
                this.Name = name;
            }


            /// <summary>
            /// Builds the profile string the WinServices Profile constructor reads: the name, then
            /// ";" plus the service for each row whose cell is exactly "Y". Example: name "Mode A"
            /// with services S1 and S2 and cells "Y" and "N" gives "Mode A;S1".
            /// </summary>
            public override String ToString()
            {
                String line = Name;
                for (int i = 0; i < service.Count; i++)
                {
                    if (include[i].Equals("Y"))
                    {
                        line += ";" + service[i];
                    }
                }
                return line;
            }
        }
    }
}
