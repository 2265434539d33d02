using Dalrotia.Spotlight.Bootstrapper.Engine.Configuration;

namespace Dalrotia.Spotlight.Bootstrapper.Engine.Detection
{
	/// <summary>
	/// Creates <see cref="IPackageDetector"/> instances.
	/// </summary>
	public interface IPackageDetectorFactory
	{
		/// <summary>
		/// Creates a detector for the given detection info.
		/// </summary>
		/// <param name="detectionInfo">Describes how to detect the package.</param>
		IPackageDetector Create(DetectionInfo detectionInfo);
	}
}
