/*
 * Exports this ILocalization implementation for DryIoc and supplies translations through the base
 * provider.
 */
using System.Windows;

using Dalrotia.Spotlight.Common.ProductLabel.Base;

using DryIocAttributes;

namespace Dalrotia.Spotlight.Bootstrapper.ProductLabel.Dalrotia
{
    using Common.Interfaces;

    [ExportEx(typeof(ILocalization))]
    public class Localization : ILocalization
    {
        public ITranslationProvider GetTranslationProvider ()
        {
            // Each call builds a new provider; nothing is cached between calls.
            var tp = new BaseTranslationProvider();
            

            return tp;
        }
    }
}
