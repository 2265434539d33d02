/*
 * Turns cleaner items and database result rows into the strings used for exclusion checks and
 * display. GetLocation builds one location string from an item interface. The Get...NameLocation
 * methods return a (content, location) pair read from named columns of a result row, and
 * GetPrivacyNameLocation chooses among them by the row's Content column.
 */
using System;
using Dalrotia.SystemSpeedup.Core.Common.Library;
using Dalrotia.SystemSpeedup.Core.Host.Database;
using Dalrotia.SystemSpeedup.Core.Services.Interface;
using Dalrotia.SystemSpeedup.Infrastructure.Database;

namespace Dalrotia.SystemSpeedup.Core.Host.Services.Utilities
{
    public static class CleanerItemHelper
    {
        /// <summary>
        /// Joins key and value name with exactly one backslash: "HKCU\Soft\" and "Run" give
        /// "HKCU\Soft\Run". With no value name, the key is returned unchanged.
        /// </summary>
        public static string GetLocation(ICleanerRegistryItem item)
        {
            if (!String.IsNullOrEmpty(item.Item))
            {
                return item.Key.TrimEnd('\\') + "\\" + item.Item;
            }

            return item.Key;
        }

        /// <summary>
        /// Returns an empty string rather than null when there is no file name.
        /// </summary>
        public static string GetLocation(ICleanerFileItem item)
        {
            if (!String.IsNullOrEmpty(item.FullFileName))
            {
                return item.FullFileName;
            }
            return string.Empty;
        }

        /// <summary>
        /// Flags equal to 4 together with the Filesystem type selects the Database path; any other
        /// combination uses Value. Either way, an empty string is returned in place of null.
        /// </summary>
        public static string GetLocation(ICleanerDatabaseItem item, ExclusionType type)
        {
            if( item.Flags == 4 &&
                type == ExclusionType.Filesystem)
            {
                if ( !String.IsNullOrEmpty(item.Database) )
                {
                    return item.Database;
                }
                else
                {
                    return String.Empty;
                }
            }
            else
            {
                if(!String.IsNullOrEmpty(item.Value))
                {
                    return item.Value;
                }
                else
                {
                    return string.Empty;
                }
            }
        }

        /// <summary>
        /// Attributes equal to 4 make the Key column both content and location. Otherwise the
        /// content is the Value column and the location is Key, the platform's directory separator,
        /// then Item.
        /// </summary>
        public static Tuple<string, string> GetRegistryNameLocation(DatabaseBackendExecuteResultItem item)
        {
            string content, location = item["Key"];
            if (item["Attributes"].ToInt() == 4)
            {
                content = item["Key"];
            }
            else
            {
                content = item["Value"];
                location = item["Key"] + System.IO.Path.DirectorySeparatorChar + item["Item"];
            }

            return Tuple.Create(content, location);
        }

        public static Tuple<string, string> GetFileNameLocation(DatabaseBackendExecuteResultItem item)
        {
            return Tuple.Create(item["FileName"], item["Path"]);
        }

        /// <summary>
        /// Flags equal to 4 split the Database path into file name (content) and directory
        /// (location). Otherwise the FileName column is the content and the whole Database column
        /// is the location.
        /// </summary>
        public static Tuple<string, string> GetDatabaseNameLocation(DatabaseBackendExecuteResultItem item)
        {
            string content, location;
            if (item["Flags"].ToInt() == 4)
            {
                content = FileUtils.GetFileName(item["Database"]);
                location = FileUtils.GetDirectoryName(item["Database"]);
            }
            else
            {
                content = item["FileName"];
                location = item["Database"];
            }

            return Tuple.Create(content, location);
        }

        public static Tuple<string, string> GetPrivacyNameLocation(DatabaseBackendExecuteResultItem item)
        {
            // Any other Content value yields the pair ("Unknown", "Unknown").
            switch((CleanerItemContent)item["Content"].ToInt())
            {
                case CleanerItemContent.Database:
                    return GetDatabaseNameLocation(item);
                case CleanerItemContent.File:
                    return GetFileNameLocation(item);
                case CleanerItemContent.Registry:
                    return GetRegistryNameLocation(item);
                default:
                    return Tuple.Create("Unknown", "Unknown");
            }
        }
    }
}
