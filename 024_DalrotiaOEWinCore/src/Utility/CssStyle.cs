using System;
using System.Collections.Generic;

namespace Dalrotia.OE.WinCore.Utility
{
    /// <summary>
    /// Utility class to read css tag sections
    /// </summary>
    public class CssStyle
    {
        private readonly string content;
        private Dictionary<string, string> values;

        /// <summary>
        /// Initializes a new instance of the <see cref="CssStyle"/> class.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <param name="content">The content.</param>
        public CssStyle(string name, string content)
        {
            this.content = content;
            this.Name = name;
        }

        /// <summary>
        /// Gets the name.
        /// </summary>
        /// <value>
        /// The name.
        /// </value>
        public string Name { get; private set; }

        /// <summary>
        /// Gets the values.
        /// </summary>
        /// <value>
        /// The values.
        /// </value>
        public Dictionary<string, string> Values
        {
            get
            {
                // Parsed once on first read and cached; later reads return the same dictionary, so
                // edits to it persist for this instance.
                if (values != null)
                    return values;

                values = new Dictionary<string, string>();
                if (content == null)
                    return values;

                // Each "name:value;" pair becomes one entry, e.g. " color: red;" gives key "color"
                // and value " red". A pair without a closing semicolon is not read.
                foreach (System.Text.RegularExpressions.Match match in System.Text.RegularExpressions.Regex.Matches(content, @"([^\:\s]+):([^\;]*);"))
                {
                    if (match.Groups.Count < 3)
                        continue;

                    // A repeated property name within one rule replaces the earlier entry, so a block
                    // declaring "color" twice keeps the last value.
                    values[match.Groups[1].Value.TrimStart()] = match.Groups[2].Value.TrimEnd();
                }
                return values;
            }
        }
    }
}
