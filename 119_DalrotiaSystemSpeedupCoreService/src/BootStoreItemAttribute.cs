/*
 * Integer bit flags for boot store items; combine them with OR, so 0x3 means both flags are set.
 */
namespace Dalrotia.SystemSpeedup.Core.Services.Interface
{
    public static class BootStoreItemAttribute
    {
        public const int None = 0x0;
        public const int SysWow64 = 0x1;
        public const int ShadowCopyProtected = 0x2;
    }
}
