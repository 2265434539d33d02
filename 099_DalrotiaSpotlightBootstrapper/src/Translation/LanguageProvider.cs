/*
 * Supplies the translation provider and its supported languages as DryIoc exports.
 * GetTranslationProvider uses a factory registered in the static Container when there is one.
 * Otherwise it loads the ProductLabel assembly, creates the first class that implements
 * ITranslationProviderFactory, registers that instance in the container if one is set, and builds
 * a provider from it.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Dalrotia.Spotlight.Bootstrapper.ProductLabel.Common.Interfaces;
using DryIoc;
using DryIocAttributes;
using ExportExAttribute = DryIocAttributes.ExportExAttribute;

namespace Dalrotia.Spotlight.Bootstrapper.Translation
{
    public class LanguageProvider
    {
        [ExportEx("supported languages")]
        public IEnumerable<CultureInfo> Languages => GetTranslationProvider().Languages;

        [ExportEx(typeof(ITranslationProvider))]
        public static ITranslationProvider GetTranslationProvider()
        {
            if (Container != null &&
                Container.IsRegistered<ITranslationProviderFactory>())
            {
                return Container.Resolve<ITranslationProviderFactory>().Create();
            }

            // Drops the extension, leaving the assembly name "ProductLabel" that AppDomain.Load
            // expects.
            var assemblyName = Path.GetFileNameWithoutExtension("ProductLabel.dll");

            var assemblyTypes = AppDomain.CurrentDomain.Load(assemblyName).GetTypes();
            // First throws InvalidOperationException when the assembly has no such class.
            var implementationType = assemblyTypes.Where(x => typeof(ITranslationProviderFactory).IsAssignableFrom(x) && x.IsClass).First();
            var factory = (ITranslationProviderFactory)Activator.CreateInstance(implementationType);

            // After registration, later calls take the container branch and skip the assembly
            // scan; when Container is null, every call loads and scans again.
            Container?.UseInstance(typeof(ITranslationProviderFactory), factory);

            return factory.Create();
        }

        public static IContainer Container { get; set; }
    }
}
