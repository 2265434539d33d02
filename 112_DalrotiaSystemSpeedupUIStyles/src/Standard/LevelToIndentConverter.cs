namespace Dalrotia.SystemSpeedup.UI.Styles.Standard
{
    using System;
    using System.Globalization;
    using System.Windows;
    using System.Windows.Data;

    /// <summary>
    /// Used to convert child element depth level into indent in TreeView component
    /// </summary>
    public class LevelToIndentConverter : IValueConverter
    {
        /// <summary>
        /// Indentation size
        /// </summary>
        private const double IndentSize = 19.0d;

        /// <summary>
        /// Converts a value.
        /// </summary>
        /// <returns>
        /// A converted value. If the method returns null, the valid null value is used.
        /// </returns>
        /// <param name="obj">The value produced by the binding source.</param>
        /// <param name="type">The type of the binding target property.</param>
        /// <param name="parameter">The converter parameter to use.</param>
        /// <param name="culture">The culture to use in the converter.</param>
        public object Convert(object obj, Type type, object parameter, CultureInfo culture)
        {
            // Only a boxed int counts as a level. Null, or any other type such as long, gives no
            // indent.
            if (obj is int)
            {
                int level = (int)obj;
                // Only the left side is indented, by the level times IndentSize. For example,
                // level 3 gives 57 units. A negative level gives a negative left margin.
                return new Thickness(level * IndentSize, 0, 0, 0);
            }
            
            return new Thickness(0);
        }

        /// <summary>
        /// Converts a value.
        /// </summary>
        /// <returns>
        /// A converted value. If the method returns null, the valid null value is used.
        /// </returns>
        /// <param name="o">The value that is produced by the binding target.</param>
        /// <param name="type">The type to convert to.</param>
        /// <param name="parameter">The converter parameter to use.</param>
        /// <param name="culture">The culture to use in the converter.</param>
        public object ConvertBack(object o, Type type, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
