namespace Dalrotia.SystemSpeedup.UI.Styles.Standard
{
    using System;
    using System.Globalization;
    using System.Linq;
    using System.Windows;
    using System.Windows.Data;
    using System.Windows.Media;

    /// <summary>
    /// Used to remove unmatched word corresponding to the command and text block length
    /// </summary>
    public class SplitTextConverter : IValueConverter
    {
        /// <summary>
        /// Commands:
        ///     Remove Last
        ///     Remove First
        ///     With Border of Container length
        ///     With Border of Text Block length
        /// </summary>
        /// <param name="value">Value to parse
        /// </param> 
        /// <param name="targetType">Target type</param>
        /// <param name="parameter">Parameter(isRemoveFirst, text block length, text block FontSize ) separated with |</param>
        /// <param name="culture">Culture type</param>
        /// <returns>
        /// Composed text
        /// </returns>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var val = value as string;
            // The parameter must be a string of the form "bool|width|fontSize". When the text
            // contains a line break, only the first part is read.
            var paramValues = (parameter as string).Split('|');

            bool isRemoveFirst = false;

            if (val == null || !bool.TryParse(paramValues[0], out isRemoveFirst))
            {
                return null;
            }

            // This first check looks for a literal backslash followed by n, and it runs before the
            // real CRLF check. Both markers are two characters long, hence the +2. With true, the
            // part before the marker is returned; with false, the part after it.
            if (val.Contains(@"\n"))
            {
                var indexOfNewLine = val.IndexOf(@"\n", StringComparison.Ordinal);
                if (!isRemoveFirst)
                {
                    return val.Substring(indexOfNewLine + 2, val.Length - indexOfNewLine - 2);
                }

                return val.Substring(0, indexOfNewLine);
            }

            if (val.Contains("\r\n"))
            {
                var indexOfNewLine = val.IndexOf("\r\n", StringComparison.Ordinal);
                if (!isRemoveFirst)
                {
                    return val.Substring(indexOfNewLine + 2, val.Length - indexOfNewLine - 2);
                }

                return val.Substring(0, indexOfNewLine);
            }

            // Width and font size are needed only when the text has no line break and must be
            // measured.
            if (paramValues.Count() < 3)
            {
                return null;
            }

            double parentWidth = 0, fontSize = 0;
            if (!double.TryParse(paramValues[1], out parentWidth) || !double.TryParse(paramValues[2], out fontSize))
            {
                return null;
            }

            FormattedText formattedText = null; // used to calculate text width
            var removedText = string.Empty;

            // Each pass after the first drops the last word and measures again, until the text
            // fits the width or one word remains. removedText keeps only the most recently dropped
            // word, not all of the dropped words.
            do
            {
                if (formattedText != null)
                {
                    removedText = val.Substring(val.LastIndexOf(' ') + 1, val.Length - val.LastIndexOf(' ') - 1);
                    val = val.Substring(0, val.LastIndexOf(' '));
                }

                var typeface = new Typeface("typeFace");
                formattedText = new FormattedText(
                    val,
                    CultureInfo.CurrentCulture,
                    FlowDirection.LeftToRight,
                    typeface,
                    fontSize,
                    Brushes.Black,
                    new NumberSubstitution(),
                    TextFormattingMode.Display);
            }
            while (formattedText.Width > parentWidth && val.IndexOf(' ') >= 0);

            // True returns the shortened text that fits. False returns the last word dropped,
            // which is empty if the full text already fitted.
            if (isRemoveFirst)
            {
                return val;
            }

            return removedText;
        }

        /// <summary>
        /// Convert the value back into original
        /// </summary>
        /// <param name="value">Value to parse
        /// </param> 
        /// <param name="targetType">Target type</param>
        /// <param name="parameter">Parameter(isRemoveFirst, text block length, text block FontSize ) separated with |</param>
        /// <param name="culture">Culture type</param>
        /// <returns>
        /// Not implemented
        /// </returns>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
