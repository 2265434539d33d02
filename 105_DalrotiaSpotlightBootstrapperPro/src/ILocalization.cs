/*
 * Declares a contract for obtaining a translation provider through localization.
 */
namespace Dalrotia.Spotlight.Bootstrapper.ProductLabel.Common.Interfaces
{
    public interface ILocalization
    {
        ITranslationProvider GetTranslationProvider();
    }
}
