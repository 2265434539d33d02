using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Dalrotia.Common.Guards;
using Microsoft.Win32;

namespace Dalrotia.Spotlight.Bootstrapper.Engine.Configuration
{
	/// <summary>
	/// Detector for registry check on the uninstall key
	/// <c>SOFTWARE\[Wow6432Node]\Microsoft\Windows\CurrentVersion\Uninstall</c>
	/// </summary>
	public class UninstallKeyDetectionInfo : DetectionInfo
	{
		/// <summary>
		/// Ctor. Uses an empty product code pattern, so that uninstall keys are matched only against the value.
		/// </summary>
		/// <param name="registryHive">The registry hive to perform the detection on. Only LM and CU are supported.</param>
		/// <param name="valueName">Value to be checked on the found uninstall keys.</param>
		/// <param name="valuePattern">Pattern against which to match <paramref name="valueName"/> value.</param>
		public UninstallKeyDetectionInfo(RegistryHive registryHive, string valueName, Regex valuePattern)
			: this(new List<RegistryHive> { registryHive }, valueName, valuePattern)
		{
		}

		/// <summary>
		/// Ctor. Uses an empty product code pattern, so that uninstall keys are matched only against the value.
		/// </summary>
		/// <param name="registryHives">A collection of registry hives, globally checked. Only LM and CU are supported.</param>
		/// <param name="valueName">Value to be checked on the found uninstall keys.</param>
		/// <param name="valuePattern">Pattern against which to match <paramref name="valueName"/> value.</param>
		public UninstallKeyDetectionInfo(ICollection<RegistryHive> registryHives, string valueName, Regex valuePattern)
			: this(registryHives, new Regex(string.Empty), new RegistryValueCondition(valueName, valuePattern))
		{
		}

		/// <summary>
		/// Ctor
		/// </summary>
		/// <param name="registryHives">Collection of registry hives, globally checked. Only LM and CU are supported.</param>
		/// <param name="productCodePattern">Pattern against which to match product code (registry key name)</param>
		/// <param name="valueCondition">Condition containing a valueName and its pattern</param>
		public UninstallKeyDetectionInfo(ICollection<RegistryHive> registryHives, Regex productCodePattern, RegistryValueCondition valueCondition)
		{
			// An empty hive collection is rejected here, so detection always has at least one hive
			// to search.
			Guard.NotNullOrEmpty(registryHives, nameof(registryHives));
			// Only these two hives are accepted; any other hive, such as Users, throws before the
			// instance is built.
			var supportedHives = new[] { RegistryHive.LocalMachine, RegistryHive.CurrentUser };
			var unsupportedHives = registryHives.Except(supportedHives);
			// Only the first unsupported hive is named in the message, even when several are
			// passed.
			if (unsupportedHives.Count() != 0)
			{
				throw new ArgumentException($"Unsupported registry hive {unsupportedHives.ElementAt(0)}.", nameof(registryHives));
			}
			// The caller's collection is stored as given rather than copied, so later changes to
			// it also change which hives are searched.
			RegistryHives = registryHives;
			// An empty pattern matches every key name, which is how the value-only constructors
			// accept any product code.
			ProductCodePattern = Guard.NotNull(productCodePattern, nameof(productCodePattern));
			ValueCondition = Guard.NotNull(valueCondition, nameof(valueCondition));
		}

		/// <summary>
		/// Collection of registry hives that are checked for detection.
		/// </summary>
		public IEnumerable<RegistryHive> RegistryHives { get; }

		/// <summary>
		/// Optional. Pattern against which to match product code (registry key name).
		/// </summary>
		public Regex ProductCodePattern { get; }

		/// <summary>
		/// Value to be checked on the found uninstall keys.
		/// </summary>
		public RegistryValueCondition ValueCondition { get; }

		/// <summary>
		/// A condition on a registry value.
		/// </summary>
		public sealed class RegistryValueCondition
		{
			/// <summary>
			/// Ctor.
			/// </summary>
			/// <param name="valueName">Value to be checked on the found uninstall keys.</param>
			/// <param name="valuePattern">Pattern against which to match <paramref name="valueName"/> value.</param>
			public RegistryValueCondition(string valueName, Regex valuePattern)
			{
				// An empty value name is rejected, because the condition always needs a named
				// value to read.
				ValueName = Guard.NotNullOrEmpty(valueName, nameof(valueName));
				Pattern = Guard.NotNull(valuePattern, nameof(valuePattern));
			}

			/// <summary>
			/// Value name.
			/// </summary>
			public string ValueName { get; }

			/// <summary>
			/// Pattern against which to match <see cref="ValueName"/> value.
			/// </summary>
			public Regex Pattern { get; }

			/// <inheritdoc />
			public override string ToString()
			{
				// This text only feeds logs and diagnostics; nothing parses it back.
				return $"Condition(Name: {ValueName}, Condition: {Pattern})";
			}
		}
	}
}
