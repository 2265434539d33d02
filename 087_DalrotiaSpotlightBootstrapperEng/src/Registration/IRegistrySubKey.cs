using Microsoft.Win32;
using Dalrotia.Spotlight.Bootstrapper.Engine.WindowsRegistry;

namespace Dalrotia.Spotlight.Bootstrapper.Engine.Registration
{
	/// <summary>
	/// Registry Key.
	/// </summary>
	public interface IRegistrySubKey
	{
		/// <summary>
		/// Gets the hive.
		/// </summary>
		/// <value>
		/// The hive.
		/// </value>
		RegistryHive Hive { get; }
		/// <summary>
		/// Gets the view.
		/// </summary>
		/// <value>
		/// The view.
		/// </value>
		WindowsRegistry.RegistryView View { get; }

		/// <summary>
		/// Gets the parent.
		/// </summary>
		/// <value>
		/// The parent.
		/// </value>
		string Parent { get;}
		/// <summary>
		/// Gets the sub key.
		/// </summary>
		/// <remarks>
		/// This excludes the <see cref="Parent"/>. See <see cref="FullKeyName"/> for
		/// the final key.
		/// </remarks>
		/// <value>
		/// The sub key.
		/// </value>
		string SubKey { get; }

		/// <summary>
		/// Gets the full name of the key.
		/// </summary>
		/// <value>
		/// The full name of the key.
		/// </value>
		string FullKeyName { get; }
	}
}
