/*
 * Exception that carries the package item whose installation failed.
 */
using System;
using System.Runtime.Serialization;
using System.Security.Permissions;

namespace Dalrotia.OE.ServiceHost
{
    [Serializable]
    public class InstallationException : Exception
    {
        public InstallationException(string message, IPackageItem package)
            : base(message)
        {
            Package = package;
        }

        public IPackageItem Package { get; private set; }

        [SecurityPermission(SecurityAction.Demand, SerializationFormatter = true)]
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
            // The package is written under the "Package" key, so serializing requires the item
            // itself to be serializable.
            info.AddValue("Package", Package);
        }
    }
}
