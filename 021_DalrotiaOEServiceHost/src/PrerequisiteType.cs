/*
 * Prerequisite kinds; Unknown is the default value zero, DotNet the other.
 */
namespace Dalrotia.OE.ServiceHost
{
    public enum PrerequisiteType
    {
        Unknown,

        DotNet,
    }
}
