// The UI core's page-size reader is MiniGui's (020) reader, the only copy in the first commit;
// the UI core's windows and handlers create it under this name.
namespace Dalrotia.OE.UiCore
{
    public class HtmlDocumentReader : Dalrotia.OE.MiniGui.HtmlDocumentReader, IHtmlDocumentReader
    {
    }
}
