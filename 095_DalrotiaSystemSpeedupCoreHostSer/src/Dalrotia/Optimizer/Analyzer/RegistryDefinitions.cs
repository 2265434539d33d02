/*
 * Holds a fixed table of registry search rules. Each rule names a hive, a key path that may
 * contain * wildcards, a value name and the check to run on what it finds. RegistrySearchRule is a
 * plain settable record, and its counters are never set here, so they start at zero.
 */
using Microsoft.Win32;
using System;
using System.Collections.Generic;

namespace Dalrotia.Optimizer.Analyzer
{
    public static class RegistryDefinitions
    {
        /// <summary>
        /// A public static field holding one shared list, so changes any caller makes to it or to
        /// its rules' counters are seen by every other user.
        /// </summary>
        public static List<RegistrySearchRule> Rules = new List<RegistrySearchRule>
        {
                new RegistrySearchRule()
                {
                    // Indexes are assigned explicitly and are not list positions: this first rule
                    // has Index 3, and the others have 35, 45, 109 and 111.
                    Index = 3,
                    HKey = RegistryHive.Users,
                    Path = @"*\Software\Classes\Local Settings\Software\Microsoft\Windows\Shell\MuiCache",
                    ValueName = "*",
                    Criterion = RegistryCheckCriterion.NotCheckNameLocalFileExists
                },
                new RegistrySearchRule()
                {
                    Index = 35,
                    HKey = RegistryHive.ClassesRoot,
                    Path = @"CLSID\*",
                    ValueName = "AppID",
                    Criterion = RegistryCheckCriterion.NotCheckAppIdExists
                },
                new RegistrySearchRule()
                {
                    Index = 45,
                    HKey = RegistryHive.ClassesRoot,
                    Path = @"CLSID\*\TypeLib",
                    ValueName = "",
                    Criterion = RegistryCheckCriterion.NotCheckTypeIdValid
                },
                new RegistrySearchRule()
                {
                    Index = 109,
                    HKey = RegistryHive.ClassesRoot,
                    Path = @"Installer\Patches\*\SourceList",
                    ValueName = "LastUsedSource",
                    Criterion = RegistryCheckCriterion.NotCheckSourceFolder
                },
                new RegistrySearchRule()
                {
                    Index = 111,
                    HKey = RegistryHive.ClassesRoot,
                    Path = @"Installer\Patches\*\SourceList\Net",
                    ValueName = "*",
                    Criterion = RegistryCheckCriterion.NotCheckValueLocalFileExists
                },
        };
    }


    public class RegistrySearchRule
    {
        public uint Index { get; set; }

        public RegistryHive HKey { get; set; }

        public string Path { get; set; }

        public string ValueName { get; set; }

        public RegistryCheckCriterion Criterion { get; set; }

        /// <summary>
        /// CheckCount and MatchCount have no logic in this class; as uint properties they start at
        /// 0 and cannot go negative.
        /// </summary>
        public uint CheckCount { get; set; }

        public uint MatchCount { get; set; }
    }
}
