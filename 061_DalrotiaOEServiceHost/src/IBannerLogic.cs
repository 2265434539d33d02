/*
 * Returns, as strings, the banner to show for a source and the popup to show for a type.
 */
namespace Dalrotia.OE.ServiceHost
{
    public interface IBannerLogic
    {
        string GetBannerToShow(string source);
        string GetPopupToShow(string type);
    }
}
