/*
 * Supplies tooltip lines as a list of strings and raises TooltipTextChanged, which carries no
 * data, when the list changes.
 */
namespace Dalrotia.OE.WinCore.Interface
{
    #region Uses

    using System;
    using System.Collections.Generic;

    #endregion

    public interface IToolTipEntryProvider
    {
        event EventHandler TooltipTextChanged;
        IList<string> TooltipItemTexts { get; }
    }
}
