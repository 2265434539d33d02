/*
 * Reads the pixel width and height of an MSHTML document's body, falling back to a caller-supplied
 * default whenever a value can't be read. Width is taken first from a stylesheet rule whose
 * selector is exactly body, then from the body's computed style. That text is cut down to a number
 * followed by px and parsed. Height is the larger of the body's scroll height and offset height.
 * Every failure path logs a warning and returns the default instead of throwing.
 */
using System;
using System.Collections;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using Dalrotia.OE.WinCore;
using Dalrotia.OE.WinCore.Interface;
using Dalrotia.OE.WinCore.Utility;
using mshtml;

namespace Dalrotia.OE.MiniGui
{
    public class HtmlDocumentReader : IHtmlDocumentReader
    {
        private readonly Dalrotia.OE.WinCore.Lazy<ILogger> logger = new Dalrotia.OE.WinCore.Lazy<ILogger>(LoggerFacade.GetCurrentClassLogger);

        public double GetWidth(IHTMLDocument2 htmlDocument, double defaultWidth)
        {
            if (htmlDocument == null)
            {
                logger.Value.Warn("Document is not of type IHTMLDocument2.");
                return defaultWidth;
            }

            if (htmlDocument.body == null)
            {
                logger.Value.Warn("Document's body It is null.");
                return defaultWidth;
            }

            var htmlBody = htmlDocument.body as DispHTMLBody;
            if (htmlBody == null)
            {
                logger.Value.Warn("Document's body is not of type HTMLBody.");
                return defaultWidth;
            }

            string widthWithPx = GetWidthStringFromHtmlDocument(htmlDocument, htmlBody);
            if (widthWithPx == null)
            {
                logger.Value.Warn("Cannot read the body's css style 'width'.");
                return defaultWidth;
            }

            // An empty string from GetWidthStringFromHtmlDocument has no px either, so it also
            // ends here with the default.
            var indexOfPx = widthWithPx.IndexOf("px", StringComparison.InvariantCultureIgnoreCase);
            
            if (indexOfPx == -1)
            {
                logger.Value.Warn(string.Format("Cannot read the body's css style 'width'. It has wrong format: '{0}'", widthWithPx));
                return defaultWidth;
            }

            // Everything from px onward is dropped: "12.5px" becomes "12.5", while a bare "px"
            // becomes an empty string that fails to parse below.
            string widthWithoutPx = widthWithPx.Remove(indexOfPx);

            double width;
            // CSS writes a decimal point whatever the user's culture, so "12.5" is parsed invariantly.
            if (!double.TryParse(widthWithoutPx, NumberStyles.Float, CultureInfo.InvariantCulture, out width))
            {
                logger.Value.Warn(string.Format(string.Format("Cannot convert body's width '{0}' into a double", widthWithoutPx)));;
                return defaultWidth;
            }

            return width;
        }

        public double GetHeight(IHTMLDocument2 htmlDocument, double defaultHeight)
        {
            if (htmlDocument == null)
            {
                logger.Value.Warn("Document is not of type IHTMLDocument2.");
                return defaultHeight;
            }

            if (htmlDocument.body == null)
            {
                logger.Value.Warn("Document does not have a body.");
                return defaultHeight;
            }

            var htmlBody = htmlDocument.body as IHTMLElement2;
            if (htmlBody == null)
            {
                logger.Value.Warn("Document's body is not of type IHTMLElement2.");
                return defaultHeight;
            }

            // scrollHeight includes content that overflows the body's box, so the larger value
            // covers it: scrollHeight 600 and offsetHeight 480 give 600.
            var height = Math.Max(htmlBody.scrollHeight, htmlDocument.body.offsetHeight);
            return height;
        }

        private string GetWidthStringFromHtmlDocument(IHTMLDocument2 htmlDocument, DispHTMLBody htmlBody)
        {
            string toCheck = string.Empty;
            try
            {
                //try to get the style block width
                toCheck = GetBodyWidthFromCss(htmlDocument);
                // The pattern also matches a bare "px", and it keeps the digits after a decimal
                // point, so "12.5px" yields "12.5px".
                toCheck = GetStringFromRegularExpression(toCheck,"[0-9]*\\.?[0-9]*px"); 
            }
            catch
            {
                toCheck = string.Empty;
            }
			// A non-empty stylesheet match wins. The computed style is read only when the
			// stylesheet gave nothing or reading it threw.
			if (!string.IsNullOrEmpty(toCheck))
				return toCheck;

            try
            {
                //try to get body inline width
                toCheck = GetBodyWidthFromBody(htmlBody);
               	// A computed width such as "auto" has no match, so the result is an empty string.
               	toCheck = GetStringFromRegularExpression(toCheck,"[0-9]*\\.?[0-9]*px");
            }
            catch
            {
                toCheck = string.Empty;
            }

            return toCheck;
        }

        internal string GetStringFromRegularExpression(string toCheck, string regularExpression)
        {
            // Match.Value is an empty string when nothing matches, so callers get "" rather than
            // null. A null input makes Match throw, which both callers catch.
            var pattern = new Regex(regularExpression);
            return pattern.Match(toCheck).Value;
        }
        
        private string GetBodyWidthFromBody(DispHTMLBody htmlBody)
        {
            try
            {
                // The as cast turns a non-string width into null, which makes the later regex call
                // throw into the caller's catch.
                return htmlBody.currentStyle.width as string;
            }
            catch
            {
                return string.Empty;
            }
        }

        private String GetBodyWidthFromCss(IHTMLDocument2 htmlDocument)
        {
            string widthWithPx = string.Empty;

         
                // Entries that are not IHTMLStyleSheet are skipped by OfType.
                var cssList = ((IEnumerable) htmlDocument.styleSheets).OfType<IHTMLStyleSheet>().ToList();

          
                cssList.ForEach(
                    cs =>
                        {
                            // Selector text is lower-cased and compared whole, so "BODY" matches
                            // but "html, body" does not. The return leaves only the lambda for the
                            // current sheet, so each later sheet with a body rule overwrites the
                            // value.
                            for (int i = 0; i < cs.rules.length; i++)
                                if (cs.rules.item(i).selectorText.ToLower().Equals("body"))
                                {
                                    // Appending "" turns a null width into an empty string.
                                    widthWithPx = cs.rules.item(i).style.width + "";
                                    return;
                                }
                        });
            

            return widthWithPx;
        }
    }
}
