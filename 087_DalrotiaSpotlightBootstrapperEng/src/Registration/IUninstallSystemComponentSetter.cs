namespace Dalrotia.Spotlight.Bootstrapper.Engine.Registration
{
	/// <summary>
	/// Sets or unsets the SystemComponent registry key for an uninstaller.
	/// </summary>
	public interface IUninstallSystemComponentSetter
	{
		/// <summary>
		/// Sets the SystemComponent flag on the product to given value
		/// </summary>
		void SetSystemComponentValue(bool isSystemComponent);
	}
}
