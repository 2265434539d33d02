using Dalrotia.Spotlight.Bootstrapper.Engine.Configuration;

namespace Dalrotia.Spotlight.Bootstrapper.Engine.Registration
{
	/// <summary>
	/// Manages the uninstaller registration
	/// </summary>
	public interface IUninstallerRegistrar
	{
		/// <summary>
		/// Sets the global uninstaller flag.<br/>
		/// Useful for telling the current application uses our uninstaller
		/// <br/>and all other related applications can be uninstalled by this one.
		/// </summary>
		void SetGlobalUninstallerFlag();

		/// <summary>
		/// Registers a new instance in the Windows Registry as an uninstaller.
		/// </summary>
		/// <param name="uninstallerRegistrationInfo">
		/// All relevant metadata used to represent the uninstaller.
		/// </param>
		void RegisterUninstaller(UninstallerRegistrationInfo uninstallerRegistrationInfo);

		/// <summary>
		/// Removes a new instance in the Windows Registry as an uninstaller.<br/>
		/// If the instance is not found, nothing happens.
		/// </summary>
		/// <param name="uninstallerRegistrationInfo">
		/// All relevant metadata used to identify the uninstaller.<br/>
		/// Only the <see cref="UninstallerRegistrationInfo.DisplayName"/> is used as an identifier.
		/// </param>
		void RemoveUninstallerRegistration(UninstallerRegistrationInfo uninstallerRegistrationInfo);
	}
}
