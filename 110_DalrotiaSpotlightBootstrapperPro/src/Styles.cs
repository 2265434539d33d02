/*
 * Resolves a WPF resource dictionary for a requested style name, exported to DryIoc as IStyles.
 */
using System.Reflection;
using System.Windows;
using DryIocAttributes;
using Dalrotia.Spotlight.Bootstrapper.ProductLabel.Common.Interfaces;
using Dalrotia.Spotlight.Common.ProductLabel.Base;

namespace Dalrotia.Spotlight.Bootstrapper.ProductLabel.Dalrotia
{
    [ExportEx(typeof(IStyles))]
    public class Styles : BaseStyles, IStyles
    {
        public ResourceDictionary GetStyle(StyleName styleName)
        {
            // Colour schemes are loaded with this executing assembly passed in, so they are looked
            // up here; every other style name falls back to GetBaseStyle.
            if (this.IsColorScheme(styleName))
                return this.LoadColorScheme(styleName, Assembly.GetExecutingAssembly());
            return this.GetBaseStyle(styleName);
        }
    }
}
