namespace Dalrotia.Spotlight.Bootstrapper.Engine.Detection
{
	/// <summary>
	/// Detects the state of a single package.
	/// </summary>
	public interface IPackageDetector
	{
		/// <summary>
		/// Detects the package state.
		/// </summary>
		PackageState Detect();
	}
}
