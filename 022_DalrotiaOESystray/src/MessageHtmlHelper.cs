/*
 * Replaces each key written as %%key%% with its value, one key after another; for example, key
 * "name" with value "x" turns "%%name%%" into "x".
 */
using System.Collections.Generic;
using Dalrotia.OE.WinCore;
using Dalrotia.OE.WinCore.Interface;

namespace Dalrotia.OE.Systray
{
    internal class MessageHtmlHelper
    {
        public static string ReplacePlaceholders(string html, Dictionary<string, string> placeholders)
        {
            string replacedHtml = html;
            foreach (string placeholder in placeholders.Keys)
            {
                replacedHtml = replacedHtml.Replace("%%" + placeholder + "%%", placeholders[placeholder]);
            }
            return replacedHtml;
        }
    }
}
