namespace Dalrotia.SystemSpeedup.UI.Styles.Standard
{
    using System.Windows;
    using System.Windows.Controls;

    /// <summary>
    /// Tree list view custom class
    /// </summary>
    public class TreeListView : TreeView
    {
        /// <summary>Stores GridView columns</summary>
        private GridViewColumnCollection _columns;

        /// <summary>Gets Get tree container</summary>
        /// <returns>TreeListView control</returns>
        protected override DependencyObject GetContainerForItemOverride()
        {
            // Every generated row container is a TreeListViewItem, so rows can report their Level
            // for column indentation.
            return new TreeListViewItem();
        }

        /// <summary>Determines whether Item its own container</summary>
        /// <param name="item">Check item</param>
        /// <returns>True if is TreeListViewItem else false</returns>
        protected override bool IsItemItsOwnContainerOverride(object item)
        {
            return item is TreeListViewItem;
        }

        /// <summary>Gets grid view info</summary>
        public GridViewColumnCollection Columns
        {
            get
            {
                // The collection is created on first read and the same instance is returned after
                // that, so templates always bind to one shared column set.
                if (this._columns == null)
                {
                    this._columns = new GridViewColumnCollection();
                }

                return this._columns;
            }
        }
    }
}
