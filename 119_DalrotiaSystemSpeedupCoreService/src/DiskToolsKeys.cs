/*
 * Setting key for the disk tools' SMART status test, stored under the same string.
 */
namespace Dalrotia.SystemSpeedup.Core.Services.Interface
{
    public static class DiskToolsKeys
    {
        #region Member Vars

        public const string SmartStatusTest = "SmartStatusTest";

        #endregion
    }
}
