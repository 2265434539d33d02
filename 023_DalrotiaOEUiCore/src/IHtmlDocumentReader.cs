/*
 * Reads the width and height of an MSHTML document, each call taking a default value.
 */
using mshtml;

namespace Dalrotia.OE.UiCore
{
	public interface IHtmlDocumentReader
	{
		double GetWidth(IHTMLDocument2 htmlDocument, double defaultWidth);
		double GetHeight(IHTMLDocument2 htmlDocument, double defaultHeigth);
	}
}
