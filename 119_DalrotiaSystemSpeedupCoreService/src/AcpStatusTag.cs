/*
 * Enumerates four status tags, from Gerneral through Task, with default values 0 to 3.
 */
namespace Dalrotia.SystemSpeedup.Core.Services.Interface
{
    public enum AcpStatusTag
    {
        Gerneral,
        BootTime,
        Junk,
        Task
    }
}
