using Dalrotia.Spotlight.Bootstrapper.Engine.Configuration;

namespace Dalrotia.Spotlight.Bootstrapper.Engine.Detection
{
	/// <summary>
	/// Detects the state of a package.
	/// </summary>
	public interface IDetector
	{
		/// <summary>
		/// Detects the package state described by <paramref name="detectionInfo"/>.
		/// </summary>
		/// <param name="detectionInfo">Describes how to detect the package.</param>
		/// <returns>The detected state.</returns>
		PackageState Detect(DetectionInfo detectionInfo);
	}
}
