/*
 * Declares a registry abstraction built on Microsoft.Win32 types. It offers typed reads and
 * writes, deletion, existence checks, key protection and sub-key listing, mostly addressed by
 * key-name strings. Most members take an optional RegistryView that defaults to
 * RegistryView.Default.
 */
using System;
using System.Collections.Generic;
using Microsoft.Win32;

namespace Dalrotia.Spotlight.Bootstrapper.Engine.WindowsRegistry
{
	public interface IRegistry
	{
		#region Methods

		/// <summary>
		/// Read has string, Boolean and Int32 overloads, and the type of the default argument picks
		/// which one is called.
		/// </summary>
		string Read( string keyName, string valueName, string defaultValue, RegistryView view = RegistryView.Default );

		Boolean Read( string keyName, string valueName, Boolean defaultValue, RegistryView view = RegistryView.Default );

		Int32 Read( string keyName, string valueName, Int32 defaultValue, RegistryView view = RegistryView.Default );

		Boolean Write( string keyName, string valueName, string value, RegistryView view = RegistryView.Default );

		Boolean Write( string keyName, string valueName, Int32 value, RegistryView view = RegistryView.Default );

		Boolean Write( string keyName, string valueName, Boolean value, RegistryView view = RegistryView.Default );

		Boolean Delete( string keyName, string valueName, RegistryView view = RegistryView.Default );

		/// <summary>
		/// Unlike most members, DeleteKey takes no RegistryView parameter.
		/// </summary>
		void DeleteKey( string keyName, string subKeyToDelete );

		void ProtectKey( string keyName, RegistryView view = RegistryView.Default );

		Boolean Exists( string keyName, string valueName, RegistryView view = RegistryView.Default );

		Boolean Exists( string keyName, RegistryView view = RegistryView.Default );

		Boolean CreateProtectedKey( string keyName, RegistryView view = RegistryView.Default );

		/// <summary>
		/// Only GetSubKeys takes the hive as a separate RegistryHive, and its view is required
		/// rather than optional.
		/// </summary>
		IEnumerable<string> GetSubKeys( RegistryHive hive, RegistryView registryView, string parentSubKey );

		#endregion
	}
}
