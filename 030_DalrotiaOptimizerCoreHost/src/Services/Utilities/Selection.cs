namespace Dalrotia.Optimizer.Core.Host.Services.Utilities
{
    /// <summary>
    /// Defines new selection
    /// </summary>
    public class Selection
    {
        /// <summary>
        /// Defines selection type (single, group)
        /// </summary>
        public SelectionType SelectionType;

        /// <summary>
        /// Seleciton wheter should be checked or unchecked
        /// </summary>
        public bool Value;

        /// <summary>
        /// Record id number
        /// </summary>
        public long Id;

        /// <summary>
        /// For group selection - category rule selection contains
        /// </summary>
        public string Contains;

        /// <summary>
        /// Selection arguments
        /// </summary>
        public object Args;
    }
}
