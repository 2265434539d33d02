/*
 * Converts between raw text and text using the five predefined XML entities. Escape replaces each
 * special character in table order, leaving an & alone when it already starts one of the five
 * entities, so existing entities are not escaped twice. Unescape runs the table backwards. Null
 * input returns null in both directions.
 */
using System;
using System.Text.RegularExpressions;

namespace Dalrotia.OE.WinCore
{
    public static class XmlEscape
    {
        private static readonly EscapeCharacter[] EscapeCharacters = new[]
        {
            new EscapeCharacter("&", "&amp;"),
            new EscapeCharacter("<", "&lt;"),
            new EscapeCharacter(">", "&gt;"),
            new EscapeCharacter("\"", "&quot;"),
            new EscapeCharacter("'", "&apos;")
        };

        public static string Escape(string xml)
        {
            if (xml == null)
            {
                return null;
            }

            var escapedXml = xml;
            foreach (var escapeCharacter in EscapeCharacters)
            {
                escapedXml = Replace(escapedXml, escapeCharacter.Character, escapeCharacter.EscapedSequence);
            }

            return escapedXml;
        }

        private static string Replace(string source, string textToReplace, string textToReplaceWith)
        {
            // The table's characters are not regex metacharacters, so each matches literally; the
            // check looks at the string as it was before this pass, e.g. "a&amp;&b" keeps the
            // first & and turns the second into &amp;.
            return Regex.Replace(source, textToReplace,
                match => IsEscapedCharSequenceAt(source, match.Index) ? textToReplace : textToReplaceWith);
        }

        private static bool IsEscapedCharSequenceAt(string source, int index)
        {

            // Every entity starts with &, so only matches of & can be left unchanged here.
            foreach (var escapeCharacter in EscapeCharacters)
            {
                if (source.IndexOf(escapeCharacter.EscapedSequence, index, StringComparison.InvariantCulture) == index)
                {
                    return true;
                }
            }
            return false;
        }

        public static string Unescape(string xml)
        {
            if (xml == null)
            {
                return null;
            }

            var unescapedXml = xml;
            // Reverse order decodes &amp; last, so "&amp;lt;" becomes "&lt;" rather than "<".
            for (var i = EscapeCharacters.Length - 1; i >= 0; i--)
            {
                var escapeCharacter = EscapeCharacters[i];
                unescapedXml = unescapedXml.Replace(escapeCharacter.EscapedSequence, escapeCharacter.Character);
            }

            return unescapedXml;
        }

        private class EscapeCharacter
        {
            public EscapeCharacter(string character, string escapedSequence)
            {
                Character = character;
                EscapedSequence = escapedSequence;
            }

            public string Character { get; private set; }

            public string EscapedSequence { get; private set; }
        }
    }
}
