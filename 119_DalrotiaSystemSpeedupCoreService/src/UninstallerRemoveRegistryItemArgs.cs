using System;

namespace Dalrotia.SystemSpeedup.Core.Services.Interface
{
    /// <summary>
    /// Removes one application's entry from the uninstall registry.
    /// </summary>
    [Serializable]
    public class UninstallerRemoveRegistryItemArgs : DefaultArgs
    {
        /// <summary>
        /// Gets or sets the Application ro remove from uninstall registry.
        /// </summary>
        public ApplicationItem ApplicationToRemove { get; set; }

        /// <summary>
        /// When set, the removal depends on a file check for the application.
        /// </summary>
        public bool CheckIfFileExists { get; set; }
    }
}
