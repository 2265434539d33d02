/*
 * Gives an HTML document's width and height, each call taking a default value.
 */
namespace Dalrotia.OE.MiniGui
{
    public interface IHtmlDocumentReader
    {
        double GetWidth(mshtml.IHTMLDocument2 htmlDocument, double defaultWidth);
        double GetHeight(mshtml.IHTMLDocument2 htmlDocument, double defaultHeigth);
    }
}
