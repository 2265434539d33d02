namespace Dalrotia.Optimizer.Core.Host.Services
{
    using System.Collections.Generic;

    /// <summary>
    /// Class for contaiing rules for the MFT cleaner. It also stores the category and subcategory infos
    /// </summary>
    class JunkMftCleanerRule
    {
        /// <summary>
        /// Gets or sets the category.
        /// </summary>
        /// <value>The category.</value>
        public string Category { get; set; }

        /// <summary>
        /// Gets or sets the subcategory.
        /// </summary>
        /// <value>The subcategory.</value>
        public string Subcategory { get; set; }

        /// <summary>
        /// Gets or sets the extensions list.
        /// </summary>
        /// <value>The extension list.</value>
        public List<string> Extensions { get; set; }
    }
}
