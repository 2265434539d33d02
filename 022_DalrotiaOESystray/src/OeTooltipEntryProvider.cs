namespace Dalrotia.OE.Systray
{
    using System;
    using System.Collections.Generic;

    using Dalrotia.OE.Systray.Properties;
    using Dalrotia.OE.WinCore.Interface;

    /// <summary>
    /// A tooltip provider for the OE software.
    /// </summary>
    public class OeTooltipEntryProvider : IToolTipEntryProvider
    {
        /// <summary>
        /// Occurs when the tooltip provider text was changed.
        /// </summary>
        public event EventHandler TooltipTextChanged
        {
            // The text never changes, so subscriptions are ignored and no event is ever raised.
            add
            {
                // Empty 
            }

            remove
            {
                // Empty
            }
        }

        /// <summary>
        /// Gets the tooltip texts.
        /// </summary>
        /// <value>
        /// The tooltip texts.
        /// </value>
        public IList<string> TooltipItemTexts
        {
            get
            {
                // A new list is built on each read, so callers may change it without effect here.
                return new List<string> { ResourcesEvreBexSystray.ProductName };
            }
        }
    }
}
