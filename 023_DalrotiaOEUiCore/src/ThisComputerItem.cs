/*
 * Tree node for a computer entry whose children are directory items, with sub-folder presence
 * derived from the Children list.
 */
using System.Collections.Generic;
using System.Linq;

namespace Dalrotia.OE.UiCore
{ 
    public class ThisComputerItem
    {
        public ThisComputerItem()
        {
            Children = new List<DirectoryItem>();
        }

        public string Name { get; set; }
        public DirectoryItemType Type { get; set; }
        /// <summary>
        /// Computed on each read, so it reflects items added to Children after construction.
        /// </summary>
        public bool HasSubFolders => Children.Any();
        public List<DirectoryItem> Children { get; set; }
    }
}
