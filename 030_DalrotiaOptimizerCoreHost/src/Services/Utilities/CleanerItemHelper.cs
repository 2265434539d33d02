/*
 * Derives display locations and (name, location) pairs for registry, file and database cleaner
 * items, either from the item interfaces or from database result rows read by column name.
 * GetPrivacyNameLocation chooses among the row-based helpers using the row's Content column.
 */
using System;
using Dalrotia.Optimizer.Core.Services.Interface;
using Dalrotia.Optimizer.Common.Tools;
using System.IO;
using Dalrotia.Optimizer.Core.Common.Library;
using Dalrotia.Optimizer.Infrastructure.Common;
using Dalrotia.Optimizer.Core.Host.Interfaces;
using Microsoft.Practices.Unity;
using Dalrotia.Optimizer.Infrastructure.Database;
using Dalrotia.Optimizer.Core.Host.Database;

namespace Dalrotia.Optimizer.Core.Host.Services.Utilities
{
    public static class CleanerItemHelper
    {
        public static string GetLocation(ICleanerRegistryItem item)
        {
            if (!string.IsNullOrEmpty(item.Item))
            {
                // Trailing backslashes are trimmed from Key so exactly one separates it from Item:
                // "Software\X\" and "Y" give "Software\X\Y"; with an empty Item, Key is returned
                // unchanged.
                return (item.Key.TrimEnd('\\')) + @"\" + item.Item;
            }
            else
            {
                return item.Key;
            }
        }

        /// <summary>
        /// Never returns null: a null or empty FullFileName yields an empty string.
        /// </summary>
        public static string GetLocation(ICleanerFileItem item)
        {
            if (!string.IsNullOrEmpty(item.FullFileName))
            {
                return (item.FullFileName);
            }
            else
            {
                return string.Empty;
            }
        }

        public static string GetLocation(ICleanerDatabaseItem item)
        {

            // Flags must equal CLEANFLAG_RUNAVAST exactly; a value with other bits set as well
            // takes the Value branch.
            if (item.Flags == (int)ItemCleanFlags.CLEANFLAG_RUNAVAST)
            {
                if (!string.IsNullOrEmpty(item.Database))
                {
                    return (item.Database);
                }
                else
                {
                    return string.Empty;
                }
            }
            else
            {
                if (!string.IsNullOrEmpty(item.Value))
                {
                    return (item.Value);
                }
                else
                {
                    return string.Empty;
                }

            }

        }

        #region NEW
        public static Tuple<string, string> GetRegistryNameLocation(DatabaseBackendExecuteResultItem item)
        {
            string name;
            string location=item["Key"];
            // With REGATTR_NEVEREXPAND the key is both name and location. Otherwise the location
            // becomes Key plus separator plus Item, and the name comes from Value.
            if (TableHelper.ToInt(item["Attributes"]) == (int)RegistryAttributes.REGATTR_NEVEREXPAND)
                name = item["Key"];
            else
            {
                name = item["Value"];
                // No backslash is trimmed from Key here, unlike GetLocation; on Windows, Key
                // "Software\X" and Item "Y" give "Software\X\Y".
                location += Path.DirectorySeparatorChar + item["Item"];
            }
            return Tuple.Create<string, string>(name, location);
        }

        /// <summary>
        /// Both columns are passed through unchanged: FileName becomes the name and Path becomes
        /// the location.
        /// </summary>
        public static Tuple<string, string> GetFileNameLocation(DatabaseBackendExecuteResultItem item)
        {
            return Tuple.Create<string, string>(item["FileName"], item["Path"]);
        }

        public static Tuple<string, string> GetDatabaseNameLocation(DatabaseBackendExecuteResultItem item)
        {
            string name;
            string location;
            // When Flags equals exactly CLEANFLAG_RUNAVAST, both parts come from the Database
            // column through FileUtils; otherwise FileName is the name and Database the location.
            if (TableHelper.ToInt(item["Flags"]) == (int)ItemCleanFlags.CLEANFLAG_RUNAVAST)
            {
                name = Dalrotia.Optimizer.Core.Common.Library.FileUtils.GetFileName(item["Database"]);
                location = Dalrotia.Optimizer.Core.Common.Library.FileUtils.GetDirectoryName(item["Database"]);
            }
            else
            {
                name = item["FileName"];
                location = item["Database"];
            }
            return Tuple.Create<string, string>(name, location);
        }

        public static Tuple<string, string> GetPrivacyNameLocation(DatabaseBackendExecuteResultItem item)
        {
            // The Content column is converted to int and cast to the enum; a number that matches
            // none of the three cases gives ("Unknown", "Unknown").
            var content=(CleanerItemContent)TableHelper.ToInt(item["Content"]);
            switch (content)
            {
                 case CleanerItemContent.Database:
                return GetDatabaseNameLocation(item);

                case CleanerItemContent.File:
                return GetFileNameLocation(item);

                case CleanerItemContent.Registry:
                return GetRegistryNameLocation(item);

                default:
                return Tuple.Create<string,string>("Unknown", "Unknown");
            }
        }

        #endregion
    }
}
