/*
 * Converts an XML string into a ConfigurationOverride keyed by each package element's id
 * attribute, carrying that package's list of absolute urls and its optional commandLine attribute.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;
using Dalrotia.Spotlight.Bootstrapper.Core.Configuration;

namespace Dalrotia.Spotlight.Bootstrapper.Core.Helper
{
    public class ConfigurationOverrideTypeConverter : TypeConverter
    {
        public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
        {
            return sourceType == typeof(string);
        }

        public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
        {
            // Only direct package children of the root are read; a package without an id
            // attribute, a repeated id, or malformed XML makes this throw.
            return new ConfigurationOverride
                (
                    XDocument
                        .Parse(value.ToString())
                        .Root
                        .Elements("package")
                        .ToDictionary(p => p.Attribute("id").Value,
                            v => new PackageInfoOverride(
                                    GetDownloadUri(v),
                                    v.Attribute("commandLine")?.Value
                                )
                                )
                );
        }

        private ICollection<Uri> GetDownloadUri(XElement packageElement)
        {
            var urls = packageElement.Elements("url");
            if (urls == null)
                return null;

            // Each url must be absolute or the Uri constructor throws; a package with no url
            // elements gets an empty list, and urls keep their document order.
            var packageUrls = urls.Select(u => new Uri(u.Value, UriKind.Absolute));
            if (packageUrls == null)
                return null;

            return packageUrls.ToList();
        }
    }
}
