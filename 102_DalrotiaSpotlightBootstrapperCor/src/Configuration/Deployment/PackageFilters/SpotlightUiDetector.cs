using System.Threading;
using DryIoc;

namespace Dalrotia.Spotlight.Bootstrapper.Core.Configuration.Deployment.PackageFilters
{
    [ExportEx(typeof(ISpotlightUiDetector))]
    internal class SpotlightUiDetector : ISpotlightUiDetector
    {
        private const string VendorGuid = "abff403a-9b56-48e6-8753-10fb19692501";

        public bool IsSpotlightUiOpen()
        {
            // The name must match the one the UI process uses, or detection always reports open.
            var mutexName = $"{ProductDefinitions.MainUiProcessName}@{VendorGuid}";

            // Creating the mutex with initial ownership claims it briefly; disposing releases the
            // handle.
            using (var mutex = new Mutex(true, mutexName, out var createdNew))
            {
                // Released, not only closed: under Mono a closed but owned mutex stays held by this thread.
                if (createdNew)
                    mutex.ReleaseMutex();
                return createdNew;
            }
        }
    }
}
