/*
 * Renders RawText so that each <a href="...">text</a> with an absolute href becomes a clickable
 * Hyperlink, and everything else stays plain text. Setting RawText first runs the coerce callback,
 * which detaches handlers and turns null into an empty string; the change callback then calls
 * Update to rebuild Inlines. Each link sits in its own non-wrapping TextBlock, and clicking it
 * raises RequestNavigate, which hands the link's Uri to NavigateCommand. Changing HyperlinkStyle
 * restyles existing links, and new links take the current style when they are created.
 */
namespace Dalrotia.Spotlight.Bootstrapper.Resources.Controls
{
    using System;
    using System.Linq;
    using System.Text.RegularExpressions;
    using System.Windows;
    using System.Windows.Automation;
    using System.Windows.Controls;
    using System.Windows.Documents;
    using System.Windows.Input;
    using System.Windows.Navigation;

    public class TextBlockWithHyperlink : TextBlock
    {
        /// <summary>
        /// Coercion runs on every set, before the change callback. The change callback runs only
        /// when the coerced value differs from the old one.
        /// </summary>
        public static readonly DependencyProperty RawTextProperty = DependencyProperty.Register(
            nameof(RawText), typeof(string), typeof(TextBlockWithHyperlink),
            new FrameworkPropertyMetadata(OnRawTextChanged, OnRawTextChanging));

        public static readonly DependencyProperty NavigateCommandProperty = DependencyProperty.Register(
            nameof(NavigateCommand), typeof(ICommand), typeof(TextBlockWithHyperlink));

        public static readonly DependencyProperty HyperlinkStyleProperty = DependencyProperty.Register(
            nameof(HyperlinkStyle), typeof(Style), typeof(TextBlockWithHyperlink),
            new FrameworkPropertyMetadata(OnHyperlinkStyleChanged));

        public ICommand NavigateCommand
        {
            get { return (ICommand)this.GetValue(NavigateCommandProperty); }
            set { this.SetValue(NavigateCommandProperty, value); }
        }

        public Style HyperlinkStyle
        {
            get { return (Style)GetValue(HyperlinkStyleProperty); }
            set { this.SetValue(HyperlinkStyleProperty, value); }
        }

        public string RawText
        {
            get { return (string)this.GetValue(RawTextProperty); }
            set { this.SetValue(RawTextProperty, value); }
        }

        private static void OnRawTextChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var target = (TextBlockWithHyperlink)d;
            var newText = e.NewValue as string;
            target.Update(newText);
        }

        private static object OnRawTextChanging(DependencyObject d, object baseValue)
        {
            var target = (TextBlockWithHyperlink)d;
            target.Clear();
            return baseValue ?? string.Empty;
        }

        private static void OnHyperlinkStyleChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var target = (TextBlockWithHyperlink)d;
            var newHyperlinkStyle = e.NewValue as Style;

            // Links are added wrapped in a TextBlock, which Inlines holds in an InlineUIContainer.
            // The search therefore unwraps that container and that block to reach each Hyperlink.
            var hyperlinks = target.Inlines
                .OfType<InlineUIContainer>()
                .Select(container => container.Child)
                .OfType<TextBlock>()
                .SelectMany(hyperlinkBlock => hyperlinkBlock.Inlines.OfType<Hyperlink>());

            foreach (var hyperlink in hyperlinks)
            {
                hyperlink.Style = newHyperlinkStyle;
            }
        }

        private void Update(string newText)
        {
            // Cleared before the empty check, so null or empty text leaves the block blank.
            this.Inlines.Clear();
            if (string.IsNullOrEmpty(newText))
            {
                return;
            }

            // Link text may not contain "<". Attributes are read from everything between "<a" and
            // the first ">", and the second pattern only matches values in double quotes.
            Regex hyperlinkRegex = new Regex("\\<a(?<attributes>[^>]*)>(?<linkText>[^<]+)</a>", RegexOptions.CultureInvariant | RegexOptions.IgnoreCase);
            Regex attributesRegex = new Regex("\\s*(?<name>\\w+)\\s*=\\s*\\\"(?<value>[^\\\"]*)\\\"", RegexOptions.CultureInvariant | RegexOptions.IgnoreCase);

            var prevIndex = 0;

            foreach (Match hyperlinkMatch in hyperlinkRegex.Matches(newText).Cast<Match>())
            {
                var attributesMatch = attributesRegex.Matches(hyperlinkMatch.Groups["attributes"].Value).Cast<Match>();
                var attributePairs = attributesMatch.Select(m => new { AttributeName = m.Groups["name"].Value, AttributeValue = m.Groups["value"].Value }).ToList();
                // When an attribute repeats, only the first id and the first href are used. Names
                // are compared case-insensitively.
                var automationId = attributePairs.FirstOrDefault(m => m.AttributeName.Equals("id", StringComparison.InvariantCultureIgnoreCase))?.AttributeValue;

                Uri uri;
                // A missing or non-absolute href fails TryCreate. For "Read <a href=\"x\">this</a>
                // now", the whole tag is kept as literal text between "Read " and " now".
                if (
                    Uri.TryCreate(
                        attributePairs.FirstOrDefault(m => m.AttributeName.Equals("href", StringComparison.InvariantCultureIgnoreCase))?.AttributeValue,
                        UriKind.Absolute,
                        out uri))
                {
                    var regularText = newText.Substring(prevIndex, hyperlinkMatch.Groups[0].Index - prevIndex);
                    this.AddText(regularText);

                    var item = hyperlinkMatch.Groups["linkText"].ToString();
                    this.AddHyperlink(item, uri, automationId);
                }
                else
                {
                    this.AddText(newText.Substring(prevIndex, hyperlinkMatch.Groups[0].Index - prevIndex));
                    this.AddText(hyperlinkMatch.Groups[0].ToString());
                }

                // Moves past the whole match, so the next plain text starts after "</a>".
                prevIndex = hyperlinkMatch.Groups[0].Length + hyperlinkMatch.Groups[0].Index;
            }

            // Emits the text after the last match, or the whole string when nothing matched.
            this.AddText(newText.Substring(prevIndex));
        }

        private void AddHyperlink(string linkText, Uri uri, string automationId)
        {
            Hyperlink link = new Hyperlink(new Run(linkText))
            {
                Style = this.HyperlinkStyle,
                NavigateUri = uri
            };

            link.RequestNavigate += this.HyperlinkOnRequestNavigate;

            if (!string.IsNullOrEmpty(automationId))
            {
                link.SetValue(AutomationProperties.AutomationIdProperty, automationId);
            }

            // NoWrap keeps a link's text on one line inside the wrapping parent.
            TextBlock hyperlinkBlock = new TextBlock()
            {
                TextWrapping = TextWrapping.NoWrap
            };

            hyperlinkBlock.Inlines.Add(link);
            this.Inlines.Add(hyperlinkBlock);
        }

        /// <summary>
        /// Empty pieces, such as the text between two adjacent links, add no inline.
        /// </summary>
        private void AddText(string regularText)
        {
            if (!string.IsNullOrEmpty(regularText))
            {
                this.Inlines.Add(regularText);
            }
        }

        private void Clear()
        {
            // Detaches the navigate handler from Hyperlink elements held directly in Inlines.
            foreach (Hyperlink hyperlink in this.Inlines.OfType<Hyperlink>())
            {
                hyperlink.RequestNavigate -= this.HyperlinkOnRequestNavigate;
            }
        }

        private void HyperlinkOnRequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            // Does nothing when NavigateCommand is unset. Otherwise the command receives the Uri
            // parsed from href.
            this.NavigateCommand?.Execute(e.Uri);
        }
    }
}
