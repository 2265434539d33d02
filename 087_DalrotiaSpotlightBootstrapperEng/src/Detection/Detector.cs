using Dalrotia.Spotlight.Bootstrapper.Engine.Configuration;
using DryIocAttributes;

namespace Dalrotia.Spotlight.Bootstrapper.Engine.Detection
{
    [ExportEx(typeof(IDetector))]
    public class Detector : IDetector
    {
        private readonly IPackageDetectorFactory _packageDetectorFactory;

        public Detector(IPackageDetectorFactory packageDetectorFactory)
        {
            _packageDetectorFactory = packageDetectorFactory;
        }

        /// <summary>
        /// Gets a value indicating that if the product is installed or not.
        /// </summary>
        public PackageState Detect(DetectionInfo detectionInfo)
        {
            return _packageDetectorFactory.Create(detectionInfo).Detect();
        }
    }
}
