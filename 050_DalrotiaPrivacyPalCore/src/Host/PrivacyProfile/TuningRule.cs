/*
 * Holds one part of a rule: its target Path and Name, off and on values as text, registry value
 * kind and per-level values. SubHash hashes Path plus Name and, together with the rule id,
 * identifies the part's database row.
 */
using System.Collections.Generic;
using Microsoft.Win32;

namespace Dalrotia.PrivacyPal.Core.Host.PrivacyProfile
{
	public class TuningRule
	{
		public int SubHash
		{
			get { return (Path + Name).GetHashCode(); }
		}

		public string Path { get; set; }
		public string Name { get; set; }
		public string OffValue { get; set; }
		public string OnValue { get; set; }
		public RegistryValueKind ValueType { get; set; }
		public readonly Dictionary<Contracts.PrivacyLevel, string> ValueInLevel = new Dictionary<Contracts.PrivacyLevel, string>();
	}
}
