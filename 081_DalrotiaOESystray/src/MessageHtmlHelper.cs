/*
 * Fills an HTML template by swapping every %%key%% marker for its dictionary value.
 */
using System;
using System.Collections.Generic;

namespace Dalrotia.OE.Systray
{
    class MessageHtmlHelper
    {
        public static string ReplacePlaceholders(string html, Dictionary<string, string> placeholders)
        {
            string resultString = html;
            foreach (var key in placeholders.Keys)
            {
                // Matching is ordinal and case-sensitive, and a value that contains a marker for a
                // key visited later gets replaced too.
                resultString = resultString.Replace("%%" + key + "%%", placeholders[key]);
            }
            return resultString;
        }
    }
}
