/*
 * Startup types stored as uint: 0 through 4 are the standard Windows values, while Delayed (200)
 * and Dependand (300) sit well above them.
 */
namespace Dalrotia.Optimizer.Core.Host.Library.WinServices
{
    public enum  ServiceStartupType: uint
    {
        Boot = 0x00000000,
        System = 0x00000001,
        Auto = 0x00000002,
        Manual = 0x00000003,
        Disabled = 0x00000004,
        Delayed = 0xC8,
        Dependand = 0x12C
    }
}
