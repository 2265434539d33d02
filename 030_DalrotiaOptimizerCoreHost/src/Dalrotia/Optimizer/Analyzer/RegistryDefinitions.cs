/*
 * Lists registry checks as data: each rule names a hive, a key path with "*" segments, a value
 * name and the check to apply. The list is built once on first use and holds five rules.
 * RegistrySearchRule only carries these values and two counters.
 */
using System;
using System.Collections.Generic;
using Microsoft.Win32;

namespace Dalrotia.Optimizer.Analyzer
{
    public static class RegistryDefinitions
    {
        public static List<RegistrySearchRule> Rules = new List<RegistrySearchRule>
        {
            new RegistrySearchRule()
            {
                // Index values are set per rule and are not consecutive. A ValueName of "", as in
                // the TypeLib rule, names a key's default value in the Windows registry.
                Index = 3, HKey = RegistryHive.Users,
                Path = @"*\Software\Classes\Local Settings\Software\Microsoft\Windows\Shell\MuiCache", ValueName = "*",
                Criterion = RegistryCheckCriterion.NotCheckNameLocalFileExists
            },

            new RegistrySearchRule()
            {
                Index = 35, HKey = RegistryHive.ClassesRoot, Path = @"CLSID\*", ValueName = "AppID",
                Criterion = RegistryCheckCriterion.NotCheckAppIdExists
            },

            new RegistrySearchRule()
            {
                Index = 45, HKey = RegistryHive.ClassesRoot, Path = @"CLSID\*\TypeLib", ValueName = "",
                Criterion = RegistryCheckCriterion.NotCheckTypeIdValid
            },

            new RegistrySearchRule()
            {
                Index = 109, HKey = RegistryHive.ClassesRoot, Path = @"Installer\Patches\*\SourceList",
                ValueName = "LastUsedSource", Criterion = RegistryCheckCriterion.NotCheckSourceFolder
            },

            new RegistrySearchRule()
            {
                Index = 111, HKey = RegistryHive.ClassesRoot, Path = @"Installer\Patches\*\SourceList\Net", ValueName = "*",
                Criterion = RegistryCheckCriterion.NotCheckValueLocalFileExists
            }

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
        /// CheckCount and MatchCount start at zero and are not set by any of these definitions.
        /// </summary>
        public uint CheckCount { get; set; }
        public uint MatchCount { get; set; }
    }
}
