/*
 * Renders a small markup language into a TextBlock's inlines through five attached properties: the
 * text, a foreground brush, a link brush, a link hover brush and a link command. Each property's
 * change callback drops null values and calls UpdateText. UpdateText rebuilds every inline from
 * the current values of all five, so the properties can be set in any order. The supported tags
 * are bold, underline, italic, color and link, matched by enum name without regard to case; <BR>
 * in newly set text becomes a line break.
 */
using System;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using Dalrotia.Optimizer.Infrastructure.Common;

namespace Dalrotia.Optimizer.UI.Common
{
    public static class FormattedTextBehavior
    {
        /// <summary>
        /// Tells UpdateText which of the five properties changed, so the incoming value can be used
        /// in place of the stored one.
        /// </summary>
        private enum PropertyType
        {
            Text,
            Foreground,
            LinkForeground,
            LinkHover,
            LinkCommand,
        }

        /// <summary>
        /// Markup tags are compared against these member names, so &lt;Italic&gt; and
        /// &lt;italic&gt; both match. None marks a '&lt;' that starts no supported tag.
        /// </summary>
        private enum SupportedTags
        {
            None,
            Bold,
            Underline,
            Italic,
            Color,
            Link,
        }

        #region Dependency Properties

        /// <summary>
        /// Defaults to an empty string, for which UpdateText returns before touching the inlines.
        /// </summary>
        public static readonly DependencyProperty FormattedTextProperty =
                DependencyProperty.RegisterAttached("FormattedText",
                typeof(string),
                typeof(FormattedTextBehavior),
                new UIPropertyMetadata("", TextChanged));

        public static string GetFormattedText(DependencyObject obj)
        {
            return (string)obj.GetValue(FormattedTextProperty);
        }

        public static void SetFormattedText(DependencyObject obj, string value)
        {
            obj.SetValue(FormattedTextProperty, value);
        }

        public static readonly DependencyProperty FormattedTextForegroundProperty =
                DependencyProperty.RegisterAttached("FormattedTextForeground",
                typeof(Brush),
                typeof(FormattedTextBehavior),
                new UIPropertyMetadata(null, ForegroundChanged));

        public static Brush GetFormattedTextForeground(DependencyObject obj)
        {
            return (Brush)obj.GetValue(FormattedTextForegroundProperty);
        }

        public static void SetFormattedTextForeground(DependencyObject obj, Brush value)
        {
            obj.SetValue(FormattedTextForegroundProperty, value);
        }

        public static readonly DependencyProperty FormattedTextLinkForegroundProperty =
                DependencyProperty.RegisterAttached("FormattedTextLinkForeground",
                typeof(Brush),
                typeof(FormattedTextBehavior),
                new UIPropertyMetadata(null, LinkForegroundChanged));

        public static Brush GetFormattedTextLinkForeground(DependencyObject obj)
        {
            return (Brush)obj.GetValue(FormattedTextLinkForegroundProperty);
        }

        public static void SetFormattedTextLinkForeground(DependencyObject obj, Brush value)
        {
            obj.SetValue(FormattedTextLinkForegroundProperty, value);
        }

        public static readonly DependencyProperty FormattedTextLinkHoverProperty =
                DependencyProperty.RegisterAttached("FormattedTextLinkHover",
                typeof(Brush),
                typeof(FormattedTextBehavior),
                new UIPropertyMetadata(null, LinkHoverChanged));

        public static Brush GetFormattedTextLinkHover(DependencyObject obj)
        {
            return (Brush)obj.GetValue(FormattedTextLinkHoverProperty);
        }

        public static void SetFormattedTextLinkHover(DependencyObject obj, Brush value)
        {
            obj.SetValue(FormattedTextLinkHoverProperty, value);
        }

        /// <summary>
        /// The command is looked up again on each link click, so whatever value is set at click
        /// time is executed, always with a null parameter.
        /// </summary>
        public static readonly DependencyProperty FormattedTextLinkCommandProperty =
                DependencyProperty.RegisterAttached("FormattedTextLinkCommand",
                typeof(ICommand),
                typeof(FormattedTextBehavior),
                new UIPropertyMetadata(null, LinkCommandChanged));

        public static ICommand GetFormattedTextLinkCommand(DependencyObject obj)
        {
            return (ICommand)obj.GetValue(FormattedTextLinkCommandProperty);
        }

        public static void SetFormattedTextLinkCommand(DependencyObject obj, ICommand value)
        {
            obj.SetValue(FormattedTextLinkCommandProperty, value);
        }

        #endregion

        #region Private Callbacks

        /// <summary>
        /// Each callback ignores a null new value, so clearing a property leaves the inlines built
        /// with its old value until another property changes.
        /// </summary>
        private static void ForegroundChanged(DependencyObject sender, DependencyPropertyChangedEventArgs args)
        {
            var newValue = args.NewValue as Brush;
            if (newValue == null)
                return;

            UpdateText(sender, PropertyType.Foreground, newValue);
        }

        private static void LinkForegroundChanged(DependencyObject sender, DependencyPropertyChangedEventArgs args)
        {
            var newValue = args.NewValue as Brush;
            if (newValue == null)
                return;

            UpdateText(sender, PropertyType.LinkForeground, newValue);
        }

        private static void LinkHoverChanged(DependencyObject sender, DependencyPropertyChangedEventArgs args)
        {
            var newValue = args.NewValue as Brush;
            if (newValue == null)
                return;

            UpdateText(sender, PropertyType.LinkHover, newValue);
        }

        private static void TextChanged(DependencyObject sender, DependencyPropertyChangedEventArgs args)
        {
            var newValue = args.NewValue as string;
            if (newValue == null)
                return;

            UpdateText(sender, PropertyType.Text, newValue);
        }

        private static void LinkCommandChanged(DependencyObject sender, DependencyPropertyChangedEventArgs args)
        {
            var newValue = args.NewValue as ICommand;
            if (newValue == null)
                return;

            UpdateText(sender, PropertyType.LinkCommand, newValue);
        }

        /// <summary>
        /// Works only on TextBlock targets; any other DependencyObject is ignored. The switch takes
        /// the changed value from the argument and reads the other three from the element.
        /// LinkCommand falls to the default branch because the command is not needed while
        /// building.
        /// </summary>
        private static void UpdateText(DependencyObject sender, PropertyType propertyType, object value)
        {
            var txt = sender as TextBlock;
            if (txt == null || value == null)
                return;

            string toFormat;
            Brush foreground;
            Brush linkForeground;
            Brush linkHover;
            switch (propertyType)
            {
                default:
                    toFormat = GetFormattedText(sender);
                    foreground = GetFormattedTextForeground(sender);
                    linkForeground = GetFormattedTextLinkForeground(sender);
                    linkHover = GetFormattedTextLinkHover(sender);
                    break;
                case PropertyType.Text:
                    // <BR> in any letter case becomes CRLF before parsing, e.g. "a<br>b" renders
                    // on two lines.
                    toFormat = Regex.Replace(value.ToString(), "<BR>", "\r\n", RegexOptions.IgnoreCase);
                    foreground = GetFormattedTextForeground(sender);
                    linkForeground = GetFormattedTextLinkForeground(sender);
                    linkHover = GetFormattedTextLinkHover(sender);
                    break;
                case PropertyType.Foreground:
                    toFormat = GetFormattedText(sender);
                    foreground = (Brush)value;
                    linkForeground = GetFormattedTextLinkForeground(sender);
                    linkHover = GetFormattedTextLinkHover(sender);
                    break;
                case PropertyType.LinkForeground:
                    toFormat = GetFormattedText(sender);
                    foreground = GetFormattedTextForeground(sender);
                    linkForeground = (Brush)value;
                    linkHover = GetFormattedTextLinkHover(sender);
                    break;
                case PropertyType.LinkHover:
                    toFormat = GetFormattedText(sender);
                    foreground = GetFormattedTextForeground(sender);
                    linkHover = (Brush)value;
                    linkForeground = GetFormattedTextLinkForeground(sender);
                    break;
            }
            // Empty or null text returns before the inlines are cleared, so the previous content
            // stays on screen.
            if (string.IsNullOrEmpty(toFormat))
                return;

            // startingTag is where the search for the next '<' begins, and after an opening tag it
            // marks the start of that tag's content. startingText is the start of text not yet
            // emitted, and after an opening tag it holds the index of the closing tag. Example:
            // "Hi <bold>you</bold>!" emits "Hi " from 0, then bold "you" from 9 to 12, then "!"
            // from 19.
            int startingTag = 0;
            int startingText = 0;
            txt.Inlines.Clear();
            while (true)
            {
                startingTag = toFormat.IndexOf("<", startingTag, StringComparison.InvariantCultureIgnoreCase);
                var tagFound = SupportedTags.None;
                var tagText = "";
                if (startingTag >= 0)
                {
                    // Enum.GetValues also yields None, so a literal "<None>" matches here but is
                    // then handled as unsupported.
                    foreach (SupportedTags tag in Enum.GetValues(typeof(SupportedTags)))
                    {
                        if (!toFormat.Substring(startingTag).StartsWith(string.Format("<{0}>", tag), StringComparison.InvariantCultureIgnoreCase))
                            continue;

                        tagFound = tag;
                        tagText = tag.ToString();
                        break;
                    }
                    // A '<' that does not open a supported tag, or opens one that is never closed,
                    // ends tag parsing. The rest of the text is emitted as one plain run.
                    if (tagFound == SupportedTags.None
                        || toFormat.IndexOf(string.Format("</{0}>", tagText), startingTag, StringComparison.InvariantCultureIgnoreCase) < 0)
                        startingTag = -1;
                }

                // Text before the tag becomes an unstyled run that inherits the TextBlock's own
                // foreground. The closing tag is searched from after the opening tag, so the first
                // matching close ends the span and nested tags stay literal. For example, "<bold>a
                // <italic>b</italic></bold>" gives one bold run reading "a <italic>b</italic>".
                if (startingTag >= 0)
                {
                    txt.Inlines.Add(new Run(toFormat.Substring(startingText, startingTag - startingText)));
                    startingTag = startingTag + string.Format("<{0}>", tagText).Length;
                    startingText = toFormat.IndexOf(string.Format("</{0}>", tagText), startingTag, StringComparison.InvariantCultureIgnoreCase);
                }
                else
                {
                    txt.Inlines.Add(new Run(toFormat.Substring(startingText, toFormat.Length - startingText)));
                    return; // Exit here
                }
                if (startingText < startingTag)
                    continue;

                // Only tagged content gets FormattedTextForeground. Link runs get no local brush,
                // because a local value would override the style setters that give links their
                // colors.
                var toAdd = new Run(toFormat.Substring(startingTag, startingText - startingTag));
                if (foreground != null && tagFound != SupportedTags.Link)
                    toAdd.Foreground = foreground;

                switch (tagFound)
                {
                    // A color span differs from plain text only in carrying the foreground brush
                    // applied above.
                    case SupportedTags.Color:  txt.Inlines.Add(new Span(toAdd)); break;
                    case SupportedTags.Bold: txt.Inlines.Add(new Bold(toAdd)); break;
                    case SupportedTags.Underline: txt.Inlines.Add(new Underline(toAdd)); break;
                    case SupportedTags.Italic: txt.Inlines.Add(new Italic(toAdd)); break;
                    case SupportedTags.Link:
                        var link = new Underline(toAdd);

                        // The style sets the link brush as the base, and the false trigger
                        // restores it when the pointer leaves. The true trigger sets the hover
                        // brush and a hand cursor. With no link brush the link keeps the inherited
                        // color; with no hover brush only the cursor changes.
                        var linkStyle = new Style(typeof(Underline));

                        var linkNormalTrigger = new Trigger { Property = ContentElement.IsMouseOverProperty, Value = false };
                        var linkMouseOverTrigger = new Trigger { Property = ContentElement.IsMouseOverProperty, Value = true };
                        linkMouseOverTrigger.Setters.Add(new Setter(FrameworkContentElement.CursorProperty, Cursors.Hand));

                        if (linkForeground != null)
                        {
                            linkStyle.Setters.Add(new Setter(Run.ForegroundProperty, linkForeground));
                            linkNormalTrigger.Setters.Add(new Setter(Run.ForegroundProperty, linkForeground));
                        }
                        if (linkHover != null)
                            linkMouseOverTrigger.Setters.Add(new Setter(Run.ForegroundProperty, linkHover));

                        // At click time the handler reads the command from the TextBlock and does
                        // nothing if the command is missing or CanExecute(null) returns false.
                        link.MouseLeftButtonDown += (param0, param1) =>
                        {
                            var command = GetFormattedTextLinkCommand(sender);
                            if (command == null || !command.CanExecute(null))
                                return;
                            command.Execute(null);
                        };

                            linkStyle.Triggers.Add(linkNormalTrigger);
                            linkStyle.Triggers.Add(linkMouseOverTrigger);

                        link.Style = linkStyle;

                        txt.Inlines.Add(link);
                        break;
                }
                // Moves past the closing tag, and the scan for the next '<' resumes from there.
                startingText = startingText + string.Format("</{0}>", tagText).Length;
                startingTag = startingText;
            }
        }

        #endregion
    }
}
