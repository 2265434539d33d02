// Replacement for the Microsoft.mshtml interop assembly: the IE DOM dispatch interfaces the UI reads a page's size from.
// They are called late-bound by member name through IDispatch, so a real IE document answers them; where no IE
// document exists (Mono) the casts fail and the callers fall back to their defaults.
using System.Runtime.InteropServices;

namespace mshtml
{
    [ComImport, Guid("332C4425-26CB-11D0-B483-00C04FD90119"), InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface IHTMLDocument2
    {
        IHTMLElement body { get; }
        IHTMLStyleSheetsCollection styleSheets { get; }
    }

    [ComImport, Guid("3050F1FF-98B5-11CF-BB82-00AA00BDCE0B"), InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface IHTMLElement
    {
        int offsetHeight { get; }
    }

    [ComImport, Guid("3050F434-98B5-11CF-BB82-00AA00BDCE0B"), InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface IHTMLElement2
    {
        int scrollHeight { get; }
    }

    [ComImport, Guid("3050F507-98B5-11CF-BB82-00AA00BDCE0B"), InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface DispHTMLBody
    {
        IHTMLCurrentStyle currentStyle { get; }
    }

    [ComImport, Guid("3050F3DB-98B5-11CF-BB82-00AA00BDCE0B"), InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface IHTMLCurrentStyle
    {
        object width { get; }
    }

    [ComImport, Guid("3050F37E-98B5-11CF-BB82-00AA00BDCE0B"), InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface IHTMLStyleSheetsCollection : System.Collections.IEnumerable
    {
    }

    [ComImport, Guid("3050F2E3-98B5-11CF-BB82-00AA00BDCE0B"), InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface IHTMLStyleSheet
    {
        IHTMLStyleSheetRulesCollection rules { get; }
    }

    [ComImport, Guid("3050F2E5-98B5-11CF-BB82-00AA00BDCE0B"), InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface IHTMLStyleSheetRulesCollection
    {
        int length { get; }
        IHTMLStyleSheetRule item(int index);
    }

    [ComImport, Guid("3050F357-98B5-11CF-BB82-00AA00BDCE0B"), InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface IHTMLStyleSheetRule
    {
        string selectorText { get; }
        IHTMLRuleStyle style { get; }
    }

    [ComImport, Guid("3050F3CF-98B5-11CF-BB82-00AA00BDCE0B"), InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface IHTMLRuleStyle
    {
        object width { get; }
    }

    /// <summary>The event object the document's event interface (107's HTMLDocumentEvents2) passes; no member is called.</summary>
    [ComImport, Guid("3050F32D-98B5-11CF-BB82-00AA00BDCE0B"), InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface IHTMLEventObj { }
}
