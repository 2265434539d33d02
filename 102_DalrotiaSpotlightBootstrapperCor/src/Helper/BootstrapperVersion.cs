/*
 * Reports the entry assembly's product version and caches the string in a static field, so every
 * instance shares one lookup; the version is exposed both as raw text and as a parsed Version.
 */
using System;
using System.Diagnostics;
using System.Reflection;
using Dalrotia.Spotlight.Bootstrapper.Engine.Helper;
using DryIocAttributes;

namespace Dalrotia.Spotlight.Bootstrapper.Core.Helper
{
    [ExportEx(typeof(IBootstrapperVersion))]
    public class BootstrapperVersion : IBootstrapperVersion
    {
        private readonly IVersionHelper _versionHelper;
        /// <summary>
        /// Shared across instances; null means not yet looked up, while an empty string records
        /// that no entry assembly exists.
        /// </summary>
        private static string _version = null;
        public BootstrapperVersion(IVersionHelper versionHelper)
        {
            _versionHelper = versionHelper;
        }

        public Version Value
        {
            get
            {
                var versionString = GetStringValue();
                if (versionString != string.Empty && _versionHelper.TryParse(versionString, out Version version))
                {
                    return version;
                }

                return new Version(0, 0, 0, 0);
            }

        }

        public override string ToString()
        {
            return GetStringValue();
        }

        public static string GetStringValue()
        {
            if (_version != null)
            {
                return _version;
            }
            var assembly = Assembly.GetEntryAssembly();
            _version = assembly == null ? string.Empty : FileVersionInfo.GetVersionInfo(assembly.Location).ProductVersion;

            return _version;
        }
    }
}
