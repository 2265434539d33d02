/*
 * Substitutes placeholders of the form %%key%% in HTML; with key "x" mapped to "1", "a %%x%% b"
 * becomes "a 1 b".
 */
using System.Collections.Generic;

namespace Dalrotia.OE.UiCore {
    internal class MessageHtmlHelper {
        public static string ReplacePlaceholders( string html, Dictionary< string, string> placeholders ) {
            var resultHtml = html;
            foreach ( var key in placeholders.Keys ) {
                resultHtml = resultHtml.Replace( "%%" + key + "%%", placeholders[ key ] );
            }

            return resultHtml;
        }
    }
}
