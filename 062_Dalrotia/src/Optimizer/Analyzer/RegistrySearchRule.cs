using Microsoft.Win32;
using System;

namespace Dalrotia.Optimizer.Analyzer
{
	/// <summary>
	/// A definition of registry junk. A registry item to check and
	/// the criterion upon which it is considered to be junk.
	/// </summary>
	public class RegistrySearchRule
	{
		/// <summary>
		/// The original index of the item
		/// </summary>
		public uint Index { get; set; }

		/// <summary>
		/// The root key (hive) of the registry item to check
		/// </summary>
		public RegistryHive HKey { get; set; }
		
		/// <summary>
		/// The path of the registry item to check
		/// </summary>
		public string Path { get; set; }
		
		/// <summary>
		/// The value name of the registry item to check
		/// </summary>
		public string ValueName { get; set; }

		/// <summary>
		/// The criterion upon which a registry item is considered to be junk
		/// </summary>
		public RegistryCheckCriterion Criterion { get; set; }

		/// <summary>
		/// The counter of how many item were checked with this row
		/// </summary>
		public uint CheckCount { get; set; }

		/// <summary>
		/// The counter of how many items were matched with this row
		/// </summary>
		public uint MatchCount { get; set; }
	}
}
