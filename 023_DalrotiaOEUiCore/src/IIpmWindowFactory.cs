/*
 * Creates an IIpmWindow from an Ipm id, HTML, a campaign id and a category.
 */
namespace Dalrotia.OE.UiCore
{
	public interface IIpmWindowFactory
	{
		IIpmWindow CreateIpmWindow(string ipmId, string html, string campaignId, string category);
	}
}
