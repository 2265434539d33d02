/*
 * Exports an ITranslationProviderFactory to DryIoc whose Create hands out the shared base
 * translation provider.
 */
using DryIocAttributes;
using Dalrotia.Spotlight.Bootstrapper.ProductLabel.Common.Interfaces;
using Dalrotia.Spotlight.Common.ProductLabel.Base;

namespace Dalrotia.Spotlight.Bootstrapper.ProductLabel.Dalrotia
{
    [ExportEx(typeof(ITranslationProviderFactory))]
    public class TranslationProviderFactory : ITranslationProviderFactory
    {
        public ITranslationProvider Create()
        {
            // Builds a new instance on every call; nothing is cached.
            return new BaseTranslationProvider();
        }
    }
}
