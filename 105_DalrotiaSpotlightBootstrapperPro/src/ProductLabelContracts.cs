// The first commit's product labels use these contracts and base classes but do not declare them.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using System.Windows;
using Dalrotia.Spotlight.Bootstrapper.ProductLabel.Common.Interfaces;

namespace Dalrotia.Spotlight.Bootstrapper.ProductLabel.Common.Interfaces
{
    public interface IProduct
    {
        string CompanyName { get; }
        string ProductName { get; }
        string InstallerSystrayAutoStartTask { get; }
    }

    public interface ITranslationProvider
    {
        IEnumerable<CultureInfo> Languages { get; }

        /// <summary>The text of <paramref name="key"/> in <paramref name="culture"/>, or null when there is none.</summary>
        string Translate(string key, CultureInfo culture);
    }

    public interface ITranslationProviderFactory
    {
        ITranslationProvider Create();
    }

    public enum StyleName { Base, ColorScheme }

    public interface IStyles
    {
        ResourceDictionary GetStyle(StyleName styleName);
    }
}

namespace Dalrotia.Spotlight.Common.ProductLabel.Base
{
    /// <summary>Texts per culture; a label adds its own, English is the one language every label has.</summary>
    public class BaseTranslationProvider : ITranslationProvider
    {
        protected readonly Dictionary<string, Dictionary<string, string>> Texts =
            new Dictionary<string, Dictionary<string, string>> { ["en"] = new Dictionary<string, string>() };

        public IEnumerable<CultureInfo> Languages
        {
            get
            {
                foreach (var name in Texts.Keys)
                    yield return new CultureInfo(name);
            }
        }

        public string Translate(string key, CultureInfo culture)
        {
            if ((Texts.TryGetValue(culture.Name, out var texts) || Texts.TryGetValue(culture.TwoLetterISOLanguageName, out texts)) &&
                texts.TryGetValue(key, out var text))
                return text;
            return Texts["en"].TryGetValue(key, out text) ? text : null;
        }
    }

    /// <summary>Style dictionaries kept as XAML resources under Styles/ of the label assemblies.</summary>
    public class BaseStyles
    {
        protected bool IsColorScheme(StyleName styleName) => styleName == StyleName.ColorScheme;

        protected ResourceDictionary LoadColorScheme(StyleName styleName, Assembly assembly) =>
            new ResourceDictionary { Source = new Uri($"pack://application:,,,/{assembly.GetName().Name};component/Styles/{styleName}.xaml") };

        protected ResourceDictionary GetBaseStyle(StyleName styleName) => LoadColorScheme(styleName, typeof(BaseStyles).Assembly);
    }
}
