namespace Dalrotia.SystemSpeedup.UI.Styles.Standard
{
    using System;
    using System.Diagnostics.CodeAnalysis;
    using System.Globalization;
    using System.Windows.Data;
    using System.Windows.Input;

    /// <summary>
    /// Bool to wait cursor converter class
    /// </summary>
    public class BoolToWaitCursorConverter : IValueConverter
    {
        /// <summary>Converts value</summary>
        /// <param name="value">Object to be converted</param>
        /// <param name="targetType">Target type</param>
        /// <param name="parameter">Converter parameter value</param>
        /// <param name="culture">Language related information</param>
        /// <returns>An object</returns>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var cursor = Cursors.Arrow;

            // The cursor is chosen only when no converter parameter is given. With any parameter,
            // the result is the bool false rather than a Cursor.
            if (parameter == null)
            {
                // A non-bool value, including null, throws InvalidCastException here.
                if (!(bool)value)
                {
                    cursor = Cursors.Arrow;
                }
                else
                {
                    cursor = Cursors.Wait;
                }

                return cursor;
            }

            return false;
        }

        /// <summary>Converts back value</summary>
        /// <param name="value">Value type to be converted</param>
        /// <param name="targetType">Convertion target type</param>
        /// <param name="parameter">Converter parameter</param>
        /// <param name="culture">Language related information</param>
        /// <returns>An object converted</returns>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var c = value as Cursor;
            if (c != null)
            {
                // This compares against the shared Cursors.Wait instance, so only that exact
                // cursor maps back to true.
                return c == Cursors.Wait;
            }

            return false;
        }
    }
}
