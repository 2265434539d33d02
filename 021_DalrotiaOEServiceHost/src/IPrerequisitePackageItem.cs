/*
 * Package item that also carries a minimum version and prerequisite type.
 */
namespace Dalrotia.OE.ServiceHost
{
    public interface IPrerequisitePackageItem : IPackageItem
    {
        string MinVerison { get; set; }

        PrerequisiteType PrerequisiteType { get; set; }
    }
}
