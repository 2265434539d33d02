namespace Dalrotia.SystemSpeedup.UI.Styles.Standard
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Globalization;
    using System.Windows;
    using System.Windows.Data;

    /// <summary>
    /// Custom TreeView Converter that sorts the child list
    /// </summary>
    public class TreeViewChildSortingConverter : IMultiValueConverter
    {
        /// <summary>
        /// Converts a value.
        /// </summary>
        /// <returns>
        /// A converted value. If the method returns null, the valid null value is used.
        /// </returns>
        /// <param name="values">The value produced by the binding source.</param><param name="targetType">The type of the binding target property.</param><param name="parameter">The converter parameter to use.</param><param name="culture">The culture to use in the converter.</param>
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            // Expects the child list first and a collection view carrying sort descriptions
            // second. Any other count gives null.
            if (values.Length != 2)
            {
                return null;
            }

            // We don't want to modify the real collection since it would also sort the main tree list, 
            // thus we create a new collection view that will contain the sorted elements
            IList sourceCollection;
            // UnsetValue or null appears while the source binding has no value yet. An empty list
            // keeps the view below constructible.
            if (values[0] == null || values[0] == DependencyProperty.UnsetValue)
            {
                sourceCollection = new List<object>();
            }
            else
            {
                sourceCollection = values[0] as IList;
            }

            // A new view is built on every binding update, and the sort descriptions are copied
            // into it rather than shared. Later changes to the second value's sorting only take
            // effect when the binding re-evaluates.
            var collectionView = new ListCollectionView(sourceCollection);
            collectionView.SortDescriptions.Clear();

            // Only the SortDescriptions of the second value are used. If it is not an
            // ICollectionView, the children keep their source order.
            var descriptions = values[1] as ICollectionView;
            if (descriptions != null)
            {
                foreach (var sortDesc in descriptions.SortDescriptions)
                {
                    collectionView.SortDescriptions.Add(sortDesc);
                }
            }

            return collectionView;
        }

        /// <summary>
        /// Converts a value.
        /// </summary>
        /// <returns>
        /// A converted value. If the method returns null, the valid null value is used.
        /// </returns>
        /// <param name="value">The value that is produced by the binding target.</param><param name="targetTypes">The array of types to convert to.</param><param name="parameter">The converter parameter to use.</param><param name="culture">The culture to use in the converter.</param>
        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
