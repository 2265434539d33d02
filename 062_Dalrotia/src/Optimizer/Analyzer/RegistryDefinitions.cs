/*
 * Declares a fixed list of five registry rules, each naming a hive, a key path, a value name and a
 * RegistryCheckCriterion that decides when a found item counts as junk. The entries are built with
 * object initializers when the class is first touched; CheckCount and MatchCount are not set here,
 * so they start at zero.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;

namespace Dalrotia.Optimizer.Analyzer
{
    /// <summary>
	/// Class that holds all registry definitions
	/// </summary>
	public static class RegistryDefinitions
	{
		/// <summary>
		/// The list of <see cref="RegistrySearchRule"/> (all definitions) 
		/// </summary>
		public static List<RegistrySearchRule> Rules = new List<RegistrySearchRule>
		{
			new RegistrySearchRule
			{
				// Index is set by hand and skips numbers, so it does not follow a rule's position
				// in this list and cannot be used as one.
				Index = 3,
				HKey = Microsoft.Win32.RegistryHive.Users,
				Path = @"*\Software\Classes\Local Settings\Software\Microsoft\Windows\Shell\MuiCache",
				ValueName = "*",
				Criterion = RegistryCheckCriterion.NotCheckNameLocalFileExists
			},
			new RegistrySearchRule
			{
				Index=35,
				HKey = Microsoft.Win32.RegistryHive.ClassesRoot,
				Path = @"CLSID\*",
				ValueName = "AppID",
				Criterion = RegistryCheckCriterion.NotCheckAppIdExists
			},
			new RegistrySearchRule
			{
				Index=45,
				HKey = Microsoft.Win32.RegistryHive.ClassesRoot,
				Path = @"CLSID\*\TypeLib",
				ValueName = "",
				Criterion = RegistryCheckCriterion.NotCheckTypeIdValid
			},
			new RegistrySearchRule
			{
				Index=109,
				HKey = Microsoft.Win32.RegistryHive.ClassesRoot,
				Path = @"Installer\Patches\*\SourceList",
				ValueName = "LastUsedSource",
				Criterion = RegistryCheckCriterion.NotCheckSourceFolder
			},
			new RegistrySearchRule
			{
				Index=111,
				HKey = Microsoft.Win32.RegistryHive.ClassesRoot,
				Path = @"Installer\Patches\*\SourceList\Net",
				ValueName = "*",
				Criterion = RegistryCheckCriterion.NotCheckValueLocalFileExists
			}
		};
	}
}
