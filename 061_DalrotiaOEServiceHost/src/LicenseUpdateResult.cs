/*
 * Two-valued outcome of a license update: Success (0) or Failed (1).
 */
namespace Dalrotia.OE.ServiceHost
{
    public enum LicenseUpdateResult
    {
        Success,
        Failed
    }
}
