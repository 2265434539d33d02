/*
 * Turns a defragmenter mode into a script identifier, and an identifier into the script's file
 * name by adding ".sdf" to the enum member's name, so a mode can be resolved to a file name in one
 * call.
 */
using Dalrotia.SystemSpeedup.Core.Common.Library.Defragmenter;
using System;

namespace Dalrotia.SystemSpeedup.Core.Host.Services.Utilities {
    public static class DefragScripts
    {
        /// <summary>
        /// Maps a defragmenter mode to its script.
        /// </summary>
        public static ScriptNames FromDefragmenterMode(DefragmenterMode mode)
        {
            switch (mode)
            {
                case DefragmenterMode.Analyze:
                    return ScriptNames.AnalyzeDisk;
                case DefragmenterMode.Defrag:
                    return ScriptNames.DefragDisk;
                case DefragmenterMode.Boot:
                    return ScriptNames.BootDisk;
                case DefragmenterMode.Flash:
                    return ScriptNames.FlashDisk;
                case DefragmenterMode.Opt:
                    return ScriptNames.SystemDisk;
                case DefragmenterMode.Film:
                    return ScriptNames.DataDisk;
                // User shares FlashDisk with Flash, so those two modes run the same script.
                case DefragmenterMode.User:
                    return ScriptNames.FlashDisk;
                default:
                    // Any value with no case here, such as an integer cast to DefragmenterMode,
                    // throws instead of falling back to a default script.
                    throw new Exception("Unknown or invalid DefragmenterMode:" + mode.ToString());
            }
        }

        public static string GetSriptName(DefragmenterMode mode)
        {
            // Goes through the same mapping, so an unmapped mode throws here as well; for example
            // Defrag gives DefragDisk and then "DefragDisk.sdf".
            return GetSriptName(FromDefragmenterMode(mode));
        }

        public static string GetSriptName(ScriptNames name)
        {
            // Uses the member name as written, so renaming an enum member changes which file is
            // asked for.
            return name.ToString() + ".sdf";
        }

        public enum ScriptNames
        {
            AnalyzeDisk,
            DefragDisk,
            SystemDisk,
            DataDisk,
            FlashDisk,
            BootDisk
        }
    }
}
