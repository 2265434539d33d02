namespace Dalrotia.Spotlight.Bootstrapper.Engine.Configuration
{
	/// <summary>
	/// The action taken when deploying an already installed package.
	/// </summary>
	public enum DeployAction
	{
		/// <summary>
		/// The package is skipped.
		/// </summary>
		Skip = 0,

		/// <summary>
		/// The package is installed again.
		/// </summary>
		Reinstall = 1,
		ActivateAndOffer,
		Always,
		AlwaysDoNothing,
		Deploy,
		Ignore,
		Install,
		NoDeployment,
		None,
		Nothing,
		SkipPackage,
		Uninstall,
		Update,
	}
}
