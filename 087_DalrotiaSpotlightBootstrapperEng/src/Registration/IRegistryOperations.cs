using Dalrotia.Spotlight.Bootstrapper.Engine.WindowsRegistry;

namespace Dalrotia.Spotlight.Bootstrapper.Engine.Registration
{
	/// <summary>
	/// Provides an API for setting and getting registry values.
	/// </summary>
	public interface IRegistryOperations
	{
		/// <summary>
		/// Sets a DWORD integer value to the specified key/value.
		/// </summary>
		/// <param name="key">The <see cref="IRegistrySubKey"/> in which to set the value.</param>
		/// <param name="valueName">Name of the value to set.</param>
		/// <param name="data">The integer.</param>
		/// <returns>Whether the value was set or not.</returns>
		bool SetDwordValue(IRegistrySubKey key, string valueName, int data);

		/// <summary>
		/// Tries to get the value of the given registry value.
		/// </summary>
		/// <param name="key">The key in which to search.</param>
		/// <param name="valueName">The name of the value to search for.</param>
		/// <returns>The data, null if none.</returns>
		string GetValue(IRegistrySubKey key, string valueName);
	}
}
