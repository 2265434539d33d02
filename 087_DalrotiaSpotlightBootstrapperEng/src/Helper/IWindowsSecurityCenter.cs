namespace Dalrotia.Spotlight.Bootstrapper.Engine.Helper
{
	/// <summary>
	/// Provides methods to check system security center
	/// Microsoft docs link https://msdn.microsoft.com/bb432506
	/// COM link https://msdn.microsoft.com/bb432508
	/// </summary>
	public interface IWindowsSecurityCenter
	{
		/// <summary>
		/// Gets and array of anti-viruses and anti-spywares installed
		/// </summary>
		/// <returns>Returns installed AVs and ASs</returns>
		SecurityProductInfo[] GetAvProducts();
	}
}
