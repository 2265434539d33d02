using System;

namespace Dalrotia.OE.ServiceHost
{
    /// <summary>
    /// Applies an update package with the given installer parameters.
    /// </summary>
    public interface IUpdater
    {
        /// <summary>
        /// Applies the update.
        /// </summary>
        /// <param name="pathToPackage">The path to package.</param>
        /// <param name="parameters">The parameters.</param>
        void ApplyUpdate(String pathToPackage, String parameters = " /install /quiet /norestart");
    }
}
