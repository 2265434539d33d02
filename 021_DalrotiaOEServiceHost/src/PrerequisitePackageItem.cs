namespace Dalrotia.OE.ServiceHost
{
    using Dalrotia.OE.WinCore;

    /// <summary>
    /// The batch installer matches on the interface, so any item implementing it runs before
    /// ordinary packages.
    /// </summary>
    public class PrerequisitePackageItem : PackageItem, IPrerequisitePackageItem
    {
        /// <summary>
        /// Gets or sets the minimum verison.
        /// </summary>
        /// <value>
        /// The minimum verison.
        /// </value>
        public string MinVerison { get; set; }

        /// <summary>
        /// Gets or sets the type of the prerequisite.
        /// </summary>
        /// <value>
        /// The type of the prerequisite.
        /// </value>
        public PrerequisiteType PrerequisiteType { get; set; }
    }
}
