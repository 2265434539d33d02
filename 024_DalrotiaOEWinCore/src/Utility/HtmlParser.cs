using System;
using System.Collections.Generic;
using System.Text;

namespace Dalrotia.OE.WinCore.Utility
{
    /// <summary>
    /// This class may hep the modification of some html document
    /// </summary>
    public class HtmlParser
    {
        private string html;
        private string styleTagContent;
        private bool styleTagChanged;

        /// <summary>
        /// Initializes a new instance of the <see cref="HtmlParser"/> class.
        /// </summary>
        /// <param name="html">The html.</param>
        public HtmlParser(string html)
        {
            this.html = html;
        }

        /// <summary>
        /// Gets the html.
        /// </summary>
        /// <value>
        /// The html.
        /// </value>
        public string Html
        {
            get
            {
                //We should update the style tag content
                if (styleTagChanged)
                {
                    // Writes the edited style text back into every style tag with attributes; the
                    // greedy body runs from the first such tag to the last closing tag, so all of
                    // that span is replaced by one copy.
                    html = System.Text.RegularExpressions.Regex.Replace(html, "(<style [^\\>]*>)((\\s|\\S)*)(</style>)", match =>
                    {
                        var result = new StringBuilder();
                        result.Append(match.Groups[1]).Append(styleTagContent).Append(match.Groups[4]);
                        return result.ToString();
                    });
                    // Reset so later reads do not re-run the replace until another UpdateStyle
                    // call.
                    styleTagChanged = false;
                }

                return html;
            }
        }

        private string StyleTagContent
        {
            get 
            {
                // Loaded lazily from the html; once set it is never reread, so SetTagContent and
                // similar edits made afterwards do not refresh it.
                if (styleTagContent == null)
                {
                    styleTagContent = GetStyleTagContent();
                }
                return styleTagContent; 
            }
            set { styleTagContent = value; }
        }

        /// <summary>
        /// Reads the styles.
        /// </summary>
        /// <returns></returns>
        public List<CssStyle> ReadStyles()
        {
            if (StyleTagContent == null)
                return null;

            var result = new List<CssStyle>();
            // A selector is only recognised when a single space precedes the brace, e.g. "p.title
            // {".
            foreach (System.Text.RegularExpressions.Match match in System.Text.RegularExpressions.Regex.Matches(StyleTagContent, @"((.)*) \{([^\}]*)"))
            {
                if (match.Groups.Count < 4)
                    continue;

                var style = new CssStyle(match.Groups[1].Value.Trim(), match.Groups[3].Value);

                result.Add(style);
            }

            return result;
        }

        /// <summary>
        /// Updates the style.
        /// </summary>
        /// <param name="styleName">Name of the style.</param>
        /// <param name="propertyName">Name of the property.</param>
        /// <param name="newValue">The new value.</param>
        public void UpdateStyle(string styleName, string propertyName, string newValue)
        {
            if (StyleTagContent == null)
                return;

            // Names are inserted unescaped, so regex characters in them such as "." act as pattern
            // syntax. The value replaced runs up to the next semicolon, leaving the semicolon in
            // place.
            string pattern = "(" + styleName + ")(\\s)*\\{([^\\}]*)(?<![\\w-])(" + propertyName + "):([^\\;]*)";
            StyleTagContent = System.Text.RegularExpressions.Regex.Replace(StyleTagContent, pattern, match =>
            {
                if (match.Groups.Count < 5)
                    return match.Value;
                var result = new StringBuilder();
                result.Append(match.Groups[1]).Append(match.Groups[2]).Append("{").Append(match.Groups[3]).Append(match.Groups[4]).Append(":").Append(newValue);
                return result.ToString();
            });

            // Marks the cached style text for write-back on the next read of Html.
            styleTagChanged = true;
        }

        /// <summary>
        /// Sets the tag content.
        /// </summary>
        /// <param name="tag">The tag.</param>
        /// <param name="content">The content.</param>
        /// <remarks>The content will be set within the first tag</remarks>
        public void SetTagContent(string tag, string content)
        {
            // The closing tag name ends at the first space or, failing that, the first '>', e.g.
            // "<div id=\"x\">" gives "</div>".
            var endPatter = tag.IndexOf(' ');
            var end = tag.IndexOf('>');
            var endIndex = endPatter == -1 ? end : endPatter;

            if (endIndex == -1)
                return;

            var endTag = "</" + tag.Substring(1, endIndex - 1) + ">";

            var patternBuilder = new System.Text.StringBuilder();
            // The body may contain no '<' or '/' characters, so only elements whose current
            // content is plain text are replaced, and every such occurrence is replaced, not just
            // the first.
            patternBuilder.AppendFormat("({0})(([^</])*)({1})", tag, endTag);
            var pattern = patternBuilder.ToString();

            html = System.Text.RegularExpressions.Regex.Replace(html, pattern, match =>
            {
                return tag + content + endTag;
            });
        }

        /// <summary>
        /// Sets the anchor link.
        /// </summary>
        /// <param name="anchorId">The anchor id.</param>
        /// <param name="link">The link.</param>
        public void SetAnchorLink(string anchorId, Uri link)
        {
            // Without single-line mode each greedy part stops at a line end, so the anchor must
            // sit on one line; only one anchor per line is matched.
            html = System.Text.RegularExpressions.Regex.Replace(html, "(.*)(<a id=\"" + anchorId + "\" href=\")([^\"]*)(\"[^>]*>)(.*)", match =>
            {
                if (match.Groups.Count != 6)
                    return match.Value;
                return match.Groups[1] + match.Groups[2].ToString() + link + match.Groups[4] + match.Groups[5];
            });
        }

        /// <summary>
        /// Sets the image element source.
        /// </summary>
        /// <param name="imgId">The img id.</param>
        /// <param name="imgSource">The img source.</param>
        public void SetImgSrc(string imgId, string imgSource)
        {
            // The greedy parts mean that with several images on a line the last matching id, src
            // and closing mark win.
            html = System.Text.RegularExpressions.Regex.Replace(html, "(.*)(<img .*id=\"" + imgId + "\".*src=\")([^\"]*)(\".*/.*>)(.*)", match =>
            {
                if (match.Groups.Count != 6)
                    return match.Value;
                return match.Groups[1] + match.Groups[2].ToString() + imgSource + match.Groups[4] + match.Groups[5];
            });
        }

        private string GetStyleTagContent()
        {
            var match = System.Text.RegularExpressions.Regex.Match(html, "<style [^\\>]*>((\\s|\\S)*)</style>");
            // Match always has two groups even when nothing matched, so a page without a style tag
            // yields an empty string here, not null.
            if (match.Groups.Count < 2)
                return null;

            return match.Groups[1].Value;
        }
    }
}
