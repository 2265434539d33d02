namespace Dalrotia.OE.WinCore.Interface.Utility
{
	/// <summary>
	/// Provides method to write a value into a section.key pair.
	/// </summary>
	public interface IIniFile
	{
		string Path { get; }
		/// <summary>
		/// Writes one value under the given section and key of the file at Path.
		/// </summary>
		void Write(string section, string key, string value);
	}
}
