using Dalrotia.Spotlight.Bootstrapper.Engine.Configuration;


namespace Dalrotia.Spotlight.Bootstrapper.Engine.Execution.Extension
{
	/// <summary>
	/// Sideloads extension
	/// </summary>
	public interface IExtensionSideloader
	{
		/// <summary>
		/// Starts the sideloading of an extension
		/// </summary>
		/// <param name="extensionPackageInfo">Describes the sideload process</param>
		void Sideload(ExtensionPackageInfo extensionPackageInfo);
	}
}
