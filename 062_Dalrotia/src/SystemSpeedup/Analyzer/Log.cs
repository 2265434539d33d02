using System;
using System.IO;

namespace Dalrotia.SystemSpeedup.Analyzer
{
    /// <summary>
    /// Simple logging mechanism.
    /// </summary>
    public class Log
    {
        /// <summary>
        /// File where to log the activity.
        /// Located and named same as the assembly with a ".log" extension
        /// </summary>
        private static readonly string _logFileName;

        /// <summary>
        /// Static constructor should intialize the log file name and delete the
        /// log file is logging is enabled.
        /// </summary>
        static Log()
        {
            // The log sits next to the assembly as "<assembly path>.log". It is reset once per
            // process, only when logging is enabled.
            _logFileName = System.Reflection.Assembly.GetExecutingAssembly().Location + ".log";

            if (Settings.Get(SettingName.LogEnabled) == 1)
            {
                if (File.Exists(_logFileName))
                {
                    try
                    {
                        File.Delete(_logFileName);
                    }
                    catch (Exception) {}
                }
            }
        }

        /// <summary>
        /// The "error" param is not used.        
        /// </summary>
        public static void Add(string s, bool error = false)
        {
            // The setting is read on every call, so logging can be switched on or off at runtime.
            // Write failures are silently dropped.
            if (Settings.Get(SettingName.LogEnabled) == 1)
            {
                try
                {
                    File.AppendAllText(_logFileName, s + "\r\n");
                }
                catch (Exception) {}
            }
        }
    }
}
