/*
 * Holds one registry backup file's path and its creation time as display text.
 */
namespace Dalrotia.SystemSpeedup.UI.ViewModels.ViewModels.Tools.Features
{
    public class RegistryChangesFileInfo
    {
        #region Properties

        public string Created { get; set; }
        public string FilePath { get; set; }

        #endregion Properties
    }
}
