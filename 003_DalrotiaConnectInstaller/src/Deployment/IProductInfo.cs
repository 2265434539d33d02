/*
 * Describes a deployable product by prototype, display texts, grey icon URI and license type, and
 * answers whether it is installed, whether it can be installed, and which version it has.
 */
using System;
using System.Runtime.Serialization;

namespace Dalrotia.Connect.Installer.Deployment
{
    public interface IProductInfo
    {
        AppPrototype Prototype { get; }

        string DisplayName { get; }

        string GenericDisplayName { get; }

        string Marketingtext { get; }

        Uri IconGrey { get; }

        LicenseType LicenseType { get; }

        bool IsInstalled();
        
        bool CanBeInstalled();

        Version GetVersion();
    }

    /// <summary>
    /// The lowercase EnumMember values are the strings matched against these values.
    /// </summary>
    [DataContract]
    public enum LicenseType
    {
        /// <summary>
        /// Free is the zero member, so an unset LicenseType reads as free.
        /// </summary>
        [EnumMember(Value = "free")]
        Free,
        [EnumMember(Value = "paid")]
        Paid,
        [EnumMember(Value = "eval")]
        Eval
    };
}
