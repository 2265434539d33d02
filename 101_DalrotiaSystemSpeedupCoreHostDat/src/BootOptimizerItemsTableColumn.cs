namespace Dalrotia.SystemSpeedup.Core.Host.Database
{
    /// <summary>
    /// Boot optimizer items table columns.
    /// </summary>
    public enum BootOptimizerItemsTableColumn
    {
        /// <summary>
        /// Item Id
        /// </summary>
        Id = 0,

        /// <summary>
        /// Boot Optimizer advice
        /// </summary>
        Advice,
        
        /// <summary>
        /// Boot Optimizer description
        /// </summary>
        Description,

        /// <summary>
        /// Boot Optimizer flags
        /// </summary>
        Flags,

        /// <summary>
        /// Application path
        /// </summary>
        Location,

        /// <summary>
        /// Name of the application publisher.
        /// </summary>
        Publisher,
        
        /// <summary>
        /// Boot Optimizer registry attributes flags
        /// </summary>
        RegAttributes,

        /// <summary>
        /// Boot Optimizer registry item
        /// </summary>
        RegItem,

        /// <summary>
        /// Boot Optimizer registry key
        /// </summary>
        RegKey,

        /// <summary>
        /// Boot Optimizer registry path
        /// </summary>
        RegPath,

        /// <summary>
        /// Boot Optimizer registry root
        /// </summary>
        RegRoot,

        /// <summary>
        /// Boot Optimizer registry value
        /// </summary>
        RegValue,

        /// <summary>
        /// Boot Optimizer tag
        /// </summary>
        Tag,

        /// <summary>
        /// Boot Optimizer title
        /// </summary>
        Title,

        /// <summary>
        /// Boot Optimizer type
        /// </summary>
        Type,

        /// <summary>
        /// Identifier for the program group this entry belongs to.
        /// </summary>
        GroupId,

        /// <summary>
        /// Title of the program group this entry belongs to.
        /// </summary>
        GroupTitle,

        /// <summary>
        /// Boot Optimizer new flag
        /// </summary>
        New,

        /// <summary>
        /// Name of the user for which the boot optimizer items is configured.
        /// </summary>
        User,

        /// <summary>
        /// Whether the boot optimizer item is marked as important.
        /// </summary>
        Important
    }
}
