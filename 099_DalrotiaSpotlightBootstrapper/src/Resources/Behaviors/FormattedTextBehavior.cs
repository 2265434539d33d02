/*
 * Turns a string attached to a TextBlock into inlines: text between <Bold> and </Bold> becomes a
 * semibold span, and each <Br> becomes a line break. Tag names are matched case-insensitively.
 * Setting the attached value fires TextChanged, which clears the block and scans the string left
 * to right. prevIndex marks the start of text not yet emitted, and tagOpenStartIndex marks the
 * next candidate tag. Each pass emits the plain run before a tag and then the tag's span, until no
 * usable tag remains and the tail is emitted as one run.
 */
namespace Dalrotia.Spotlight.Bootstrapper.Resources.Behaviors
{
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Documents;

    /// <summary>
    /// Implementing a behavior that will supply a formatted text(with bold, italic etc) to a TextBlock control.
    /// </summary>
    public static class FormattedTextBehavior
    {
        /// <summary>
        /// Each change of the attached value runs TextChanged. The empty default leaves a TextBlock
        /// that never sets it untouched.
        /// </summary>
        public static readonly DependencyProperty FormattedTextProperty = DependencyProperty.RegisterAttached(
            "FormattedText", typeof(string), typeof(FormattedTextBehavior), new UIPropertyMetadata(string.Empty, TextChanged));

        /// <summary>
        /// Member names double as the tag text: string.Format turns Bold into "&lt;Bold&gt;" and Br
        /// into "&lt;Br&gt;". None is also tried, and "&lt;None&gt;" does match, but it is then
        /// rejected like any unknown tag.
        /// </summary>
        private enum SupportedTags
        {
            None = 0,
            Bold = 1,
            Br = 2,
        }

        public static string GetFormattedText(DependencyObject obj)
        {
            return (string)obj.GetValue(FormattedTextProperty);
        }

        public static void SetFormattedText(DependencyObject obj, string value)
        {
            obj.SetValue(FormattedTextProperty, value);
        }

        private static void TextChanged(DependencyObject sender, DependencyPropertyChangedEventArgs args)
        {
            string argsv = args.NewValue as string;
            // Null or empty input returns before Inlines are cleared, so the block keeps whatever
            // it showed before.
            if (argsv == null || string.IsNullOrEmpty(argsv))
            {
                return;
            }

            // Attaching the property to anything other than a TextBlock has no effect.
            var textBlock = sender as TextBlock;
            if (textBlock == null)
            {
                return;
            }

            int prevIndex = 0;
            int tagOpenStartIndex = 0;

            textBlock.Inlines.Clear();
            // Any "<" that does not start a supported tag, or starts one that is never closed,
            // ends parsing, and the rest of the text, including that "<", is added as a plain run.
            while (tagOpenStartIndex >= 0)
            {
                tagOpenStartIndex = argsv.IndexOf("<", prevIndex, StringComparison.InvariantCultureIgnoreCase);
                var tag = SupportedTags.None;
                var tagName = string.Empty;
                if (tagOpenStartIndex >= 0)
                {
                    foreach (var item in Enum.GetValues(typeof(SupportedTags)))
                    {
                        if (argsv.Substring(tagOpenStartIndex).StartsWith(string.Format("<{0}>", item), StringComparison.InvariantCultureIgnoreCase))
                        {
                            tag = (SupportedTags)item;
                            tagName = item.ToString();
                            break;
                        }
                    }


                    // Br has no closing tag, so only Bold must find its "</Bold>" after the
                    // opening tag.
                    if (tag == SupportedTags.None
                        || (tag != SupportedTags.Br && argsv.IndexOf("</" + tagName + ">", tagOpenStartIndex, StringComparison.InvariantCultureIgnoreCase) < 0))
                    {
                        tagOpenStartIndex = -1;
                    }
                }

                if (tagOpenStartIndex >= 0)
                {
                    // add regular text between tags
                    Run runRegularText = new Run(argsv.Substring(prevIndex, tagOpenStartIndex - prevIndex));
                    textBlock.Inlines.Add(runRegularText);

                    // Moves past the opening tag: for "<Bold>" at index 1, this gives 7, the first
                    // character of the bold content.
                    tagOpenStartIndex = tagOpenStartIndex + ("<" + tagName + ">").Length;
                    if (tag == SupportedTags.Br)
                    {
                        prevIndex = tagOpenStartIndex;
                    }
                    else
                    {
                        // Find the close tag
                        prevIndex = argsv.IndexOf("</" + tagName + ">", tagOpenStartIndex, StringComparison.InvariantCultureIgnoreCase);
                    }
                }
                else
                {
                    // If no tag are found simply add the remaining text as a normal run.
                    Run run = new Run(argsv.Substring(prevIndex, (argsv.Length - prevIndex)));
                    textBlock.Inlines.Add(run);

                    return;
                }

                // Add formatted text.
                if (prevIndex >= tagOpenStartIndex)
                {
                    // Bold content is taken verbatim, so tags nested inside it are shown as
                    // literal text.
                    Run runFormattedText = new Run(tag == SupportedTags.Br ? "\r\n" : argsv.Substring((tagOpenStartIndex), (prevIndex - tagOpenStartIndex)));

                    switch (tag)
                    {
                        case SupportedTags.Bold:
                            Span spanBoldText = new Span(runFormattedText);
                            // The span copies the block's current font size.
                            spanBoldText.FontWeight = FontWeights.SemiBold;
                            spanBoldText.FontSize = textBlock.FontSize;
                            textBlock.Inlines.Add(spanBoldText);
                            break;
                        case SupportedTags.Br:
                            textBlock.Inlines.Add(new Span(runFormattedText));
                            break;
                    }

                    if (tag != SupportedTags.Br)
                    {
                        // Skips "</Bold>" so that the next search for "<" starts after it.
                        prevIndex = prevIndex + ("</" + tagName + ">").Length;
                    }
                }
            }
        }
    }
}
