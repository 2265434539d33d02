namespace Dalrotia.Spotlight.Bootstrapper.Engine.Helper
{
	/// <summary>
	/// Provides registry access of "Software\Dalrotia\Common" key
	/// </summary>
	public interface ICommonDalrotiaRegistry
	{
		/// <summary>
		/// Retrieves string value for the specified value name of main key
		/// </summary>
		/// <param name="valueName">The name of the value to retrieve</param>
		/// <param name="defaultValue">Returned value if value name is not found</param>
		/// <returns>String value for the specified value name</returns>
		string Read(string valueName, string defaultValue);

		/// <summary>
		/// Retrieves integer value for the specified value name of main key
		/// </summary>
		/// <param name="valueName">The name of the value to retrieve</param>
		/// <param name="defaultValue">Returned value if value name is not found</param>
		/// <returns>Integer value for the specified value name</returns>
		int Read(string valueName, int defaultValue);

		/// <summary>
		/// Sets string type value for the specified value name of main key
		/// </summary>
		/// <param name="valueName">The name of the value to set</param>
		/// <param name="value">String value</param>
		void Write(string valueName, string value);

		/// <summary>
		/// Deletes the specified value if exists
		/// </summary>
		/// <param name="valueName">The name of the value to delete</param>
		void Delete(string valueName);

		/// <summary>
		/// Renames registry value name
		/// </summary>
		/// <param name="valueName">Value name to rename</param>
		/// <param name="newValueName">The new name given ot the value</param>
		void RenameValue(string valueName, string newValueName);
	}
}
