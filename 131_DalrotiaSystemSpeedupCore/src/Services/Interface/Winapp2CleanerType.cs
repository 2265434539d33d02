namespace Dalrotia.SystemSpeedup.Core.Services.Interface
{
    // WARNING! Enum entries must be identical to enum WINAPP2_CLEANER_TYPE in definition_file_loader_backend.h
    public enum Winapp2CleanerType
    {
        /// <summary>
        /// Junk is 0 and Registry is 1; the order must match the native header.
        /// </summary>
        Junk,
        Registry
    }
}
