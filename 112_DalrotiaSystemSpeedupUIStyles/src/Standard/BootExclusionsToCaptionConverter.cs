/*
 * Turns a collection of semicolon-separated entries into a new collection of display captions, one
 * per entry and in the same order. Each caption is the second field, optionally followed by a
 * detail field in parentheses. Input that is not an ObservableCollection<string> gives null.
 */
namespace Dalrotia.SystemSpeedup.UI.Styles.Standard
{
    using System;
    using System.Collections.ObjectModel;
    using System.Diagnostics.CodeAnalysis;
    using System.Globalization;
    using System.Windows.Data;
    using System.Windows.Markup;

    /// <summary>Converts value</summary>
    public class BootExclusionsToCaptionConverter : IValueConverter
    {
        /// <summary>Converts value</summary>
        /// <param name="value">Object to convert</param>
        /// <param name="targetType">Convertion target type</param>
        /// <param name="parameter">Parameter</param>
        /// <param name="culture">Language related information</param>
        /// <returns>An object</returns>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var exceptionCollection = value as ObservableCollection<string>;
            if (exceptionCollection != null)
            {
                // Captions go into a new collection, so the bound source collection is left
                // unchanged.
                var listOfItems = new ObservableCollection<string>();
                foreach (var exceptionItem in exceptionCollection)
                {
                    // An entry with no semicolon splits into one field and ends in the "---"
                    // branch.
                    var exceptionItemDetails = exceptionItem.Split(';');

                    if (exceptionItemDetails.Length == 2)
                    {
                       listOfItems.Add(exceptionItemDetails[1]);
                    }
                    else if (exceptionItemDetails.Length > 2)
                    {
                        // The fourth field is used only when the third is blank and a fourth
                        // exists. For example, "a;Name;;Detail" becomes "Name (Detail)", and
                        // "a;Name;;" becomes "Name".
                        if (string.IsNullOrWhiteSpace(exceptionItemDetails[2]) && exceptionItemDetails.Length > 3)
                        {
                            listOfItems.Add(string.IsNullOrWhiteSpace(exceptionItemDetails[3]) ? exceptionItemDetails[1] : exceptionItemDetails[1] + " (" + exceptionItemDetails[3] + ")");
                        }
                        else
                        {
                            // The third field is the detail here. For example, "a;Name;X" becomes
                            // "Name (X)", and "a;Name; " becomes just "Name".
                            listOfItems.Add(string.IsNullOrWhiteSpace(exceptionItemDetails[2]) ? exceptionItemDetails[1] : exceptionItemDetails[1] + " (" + exceptionItemDetails[2] + ")");
                        }
                    }
                    else
                    {
                        // Entries with fewer than two fields still get a placeholder, so the
                        // caption list keeps one item per source entry.
                        listOfItems.Add("---");
                    }
                }

                return listOfItems;
            }

            return null;
        }

        /// <summary>Convert back value</summary>
        /// <param name="value">Value to be converted</param>
        /// <param name="targetType">Convertion target type</param>
        /// <param name="parameter">Convertion parameter</param>
        /// <param name="culture">Language related information</param>
        /// <returns>An object</returns>
        /// <exception cref="System.NotSupportedException">Not supported</exception>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Captions cannot be mapped back to entries, so the binding works one way only.
            throw new NotSupportedException();
        }
    }
}
