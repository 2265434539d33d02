namespace Dalrotia.SystemSpeedup.UI.Styles.Standard
{
    using System.Windows;
    using System.Windows.Controls;

    /// <summary>Custom TreeListViewItem</summary>
    public class TreeListViewItem : TreeViewItem
    {
        /// <summary>Stores item level</summary>
        private int _level = -1;

        /// <summary>Gets item for item tree container</summary>
        /// <returns>TreeListViewItem object</returns>
        protected override DependencyObject GetContainerForItemOverride()
        {
            // Nested children also get TreeListViewItem containers, so Level can walk up through
            // every ancestor.
            return new TreeListViewItem();
        }

        /// <summary>Determines whether Item its own container</summary>
        /// <param name="item">Check item</param>
        /// <returns>True or false accordingly</returns>
        protected override bool IsItemItsOwnContainerOverride(object item)
        {
            return item is TreeListViewItem;
        }

        /// <summary>Gets level number</summary>
        public int Level
        {
            get
            {
                // The level is recomputed on every read by walking up the parents: the root is 0,
                // a child 1, a grandchild 2. The cached _level value is never read.
                var parent = ItemsControlFromItemContainer(this) as TreeListViewItem;
                this._level = (parent != null) ? parent.Level + 1 : 0;

                return this._level;
            }
        }
    }
}
