namespace Dalrotia.Spotlight.Bootstrapper.Engine.Helper
{
	/// <summary>
	/// Provides registry access of "Software\Dalrotia\AntiVir Security" key
	/// </summary>
	public interface IDalrotiaSecurityRegistry
	{
		/// <summary>
		/// Retrieves string value for the specified value name of main key
		/// </summary>
		/// <param name="valueName">The name of the value to retrieve</param>
		/// <param name="defaultValue">Returned value if value name is not found</param>
		/// <returns>String value for the specified value name</returns>
		string Read(string valueName, string defaultValue);

		/// <summary>
		/// Retrieves string value for the specified value name of a subKey
		/// </summary>
		/// <param name="subKeyName">The name of the subKey in which lies the value to retrieve. Example <c>Persistent Data</c></param>
		/// <param name="valueName">The name of the value to retrieve</param>
		/// <param name="defaultValue">Returned value if value name is not found</param>
		/// <returns>String value for the specified value name</returns>
		string Read(string subKeyName, string valueName, string defaultValue);

		/// <summary>
		/// Retrieves integer value for the specified value name of main key
		/// </summary>
		/// <param name="valueName">The name of the value to retrieve</param>
		/// <param name="defaultValue">Returned value if value name is not found</param>
		/// <returns>Integer value for the specified value name</returns>
		int Read(string valueName, int defaultValue);

		/// <summary>
		/// Retrieves boolean value for the specified value name of a subKey
		/// </summary>
		/// <param name="subKeyName">The name of the subKey in which lies the value to retrieve. Example <c>Persistent Data</c></param>
		/// <param name="valueName">The name of the value to retrieve</param>
		/// <param name="defaultValue">Returned value if value name is not found</param>
		/// <returns>Boolean value for the specified value name</returns>
		bool Read(string subKeyName, string valueName, bool defaultValue);

		/// <summary>
		/// Retrieves integer value for the specified value name of a subKey
		/// </summary>
		/// <param name="subKeyName">The name of the subKey in which lies the value to retrieve. Example <c>Persistent Data</c></param>
		/// <param name="valueName">The name of the value to retrieve</param>
		/// <param name="defaultValue">Returned value if value name is not found</param>
		/// <returns>Integer value for the specified value name</returns>
		int Read(string subKeyName, string valueName, int defaultValue);

		/// <summary>
		/// Check if registry value from subkey is exists
		/// </summary>
		/// <param name="subKeyName">The name of the subKey in which lies the value to check. Example <c>Persistent Data</c></param>
		/// <param name="valueName">The name of the value from subkey to check</param>
		/// <returns>True if value name is exists</returns>
		bool Exists(string subKeyName, string valueName);

		/// <summary>
		/// Sets string type value for the specified value name of main key
		/// </summary>
		/// <param name="valueName">The name of the value to set</param>
		/// <param name="value">String value</param>
		void Write(string valueName, string value);

		/// <summary>
		/// Sets boolean type value for the specified value name of a subKey
		/// </summary>
		/// <param name="subKeyName">The name of the subKey in which lies the value to set. Example <c>Persistent Data</c></param>
		/// <param name="valueName">The name of the value to set</param>
		/// <param name="value">Boolean value</param>
		void Write(string subKeyName, string valueName, bool value);

		/// <summary>
		/// Sets string type value for the specified value name of a subKey
		/// </summary>
		/// <param name="subKeyName">The name of the subKey in which lies the value to set. Example <c>Persistent Data</c></param>
		/// <param name="valueName">The name of the value to set</param>
		/// <param name="value">String value</param>
		void Write(string subKeyName, string valueName, string value);

		/// <summary>
		/// Sets integer type value for the specified value name of a subKey
		/// </summary>
		/// <param name="subKeyName">The name of the subKey in which lies the value to set. Example <c>Persistent Data</c></param>
		/// <param name="valueName">The name of the value to set</param>
		/// <param name="value">Integer value</param>
		void Write(string subKeyName, string valueName, int value);

		/// <summary>
		/// Deletes the specified value if exists
		/// </summary>
		/// <param name="valueName">The name of the value to delete</param>
		void Delete(string valueName);

		/// <summary>
		/// Deletes the specified value from subkey if exists
		/// </summary>
		/// <param name="subKeyName">The name of the subKey in which lies the value to check. Example <c>Persistent Data</c></param>
		/// <param name="valueName">The name of the value to delete</param>
		void Delete(string subKeyName, string valueName);
	}
}
