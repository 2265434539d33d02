using System;

namespace Dalrotia.Spotlight.Bootstrapper.Engine.Helper
{
	/// <summary>
	/// Defines methods to check and compare version formatted strings
	/// </summary>
	public interface IVersionHelper
	{
		/// <summary>
		/// String to value conversion method
		/// </summary>
		/// <param name="strVersion">String value to convert</param>
		/// <param name="result">Conversion result</param>
		/// <returns>True on valid format</returns>
		bool TryParse(string strVersion, out Version result);

		/// <summary>
		/// Gets the operating system version
		/// </summary>
		/// <remarks>If Windows 10 is not declared in app manifest returns Windows 8.1</remarks>
		/// <returns></returns>
		Version GetOsVersion();
	}
}
