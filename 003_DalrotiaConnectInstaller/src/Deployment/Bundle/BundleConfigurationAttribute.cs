/*
 * Attribute placed on a field to give a bundle name, license type and product prototypes;
 * OfflineBundleResolver reads it from a BundleId value.
 */
using System;
using Dalrotia.Connect.Installer.REST;

namespace Dalrotia.Connect.Installer.Deployment.Bundle
{
    [AttributeUsage(AttributeTargets.Field, Inherited = false, AllowMultiple = false)]
    public class BundleConfigurationAttribute : Attribute
    {
        public string Name { get; set; }
        public LicenseType LicenseType { get; set; }
        public AppPrototype[] Products { get; set; }
    }
}
