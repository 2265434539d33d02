namespace Dalrotia.Spotlight.Bootstrapper.Engine.Helper
{
	/// <summary>
	/// Provides registry access of "Software\Dalrotia\Spotlight\Bootstrapper" key
	/// </summary>
	public interface IBootstrapperRegistry
	{
		/// <summary>
		/// Retrieves string value for the specified value name
		/// </summary>
		/// <param name="valueName">The name of the value to retrieve</param>
		/// <param name="defaultValue">Returned value if value name is not found</param>
		/// <returns>String value for the specified value name</returns>
		string Read(string valueName, string defaultValue);

		/// <summary>
		/// Retrieves integer value for the specified value name
		/// </summary>
		/// <param name="valueName">The name of the value to retrieve</param>
		/// <param name="defaultValue">Returned value if value name is not found</param>
		/// <returns>Integer value for the specified value name</returns>
		int Read(string valueName, int defaultValue);

		/// <summary>
		/// Retrieves boolean value for the specified value name
		/// </summary>
		/// <param name="valueName">The name of the value to retrieve</param>
		/// <param name="defaultValue">Returned value if value name is not found</param>
		/// <returns>Boolean value for the specified value name</returns>
		bool Read(string valueName, bool defaultValue);

		/// <summary>
		/// Sets string type value for the specified value name
		/// </summary>
		/// <param name="valueName">The name of the value to set</param>
		/// <param name="value">String value</param>
		void Write(string valueName, string value);

		/// <summary>
		/// Sets boolean type value for the specified value name
		/// </summary>
		/// <param name="valueName">The name of the value to set</param>
		/// <param name="value">Boolean value</param>
		void Write(string valueName, bool value);

		/// <summary>
		/// Sets integer type value for the specified value name
		/// </summary>
		/// <param name="valueName">The name of the value to set</param>
		/// <param name="value">Integer value</param>
		void Write(string valueName, int value);

		/// <summary>
		/// Deletes the specified value if exists
		/// </summary>
		/// <param name="valueName">The name of the value to delete</param>
		void Delete(string valueName);
	}
}
