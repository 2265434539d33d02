namespace Dalrotia.OE.ServiceHost
{
    using System;
    using System.Runtime.Serialization;
    using System.Security.Permissions;

    /// <summary>
    /// Custom exception to be used during installation.
    /// </summary>
    [Serializable]
    public class InstallationException : Exception
    {
        /// <summary>
        /// Holds the package that failed, so a handler can tell which item of a batch threw.
        /// </summary>
        public InstallationException(string message, IPackageItem package)
            : base(message)
        {
            this.Package = package;
        }

        /// <summary>Gets  the package.</summary>
        /// <value>The package.</value>
        public IPackageItem Package { get; private set; }

        /// <summary>
        /// Gets the object data for serialization.
        /// </summary>
        /// <param name="info">The info.</param>
        /// <param name="context">The context.</param>
        [SecurityPermissionAttribute(SecurityAction.Demand, SerializationFormatter = true)]
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
            // Only the package is added on top of the base data, and it must be serializable for
            // this to work.
            info.AddValue("Package", this.Package);
        }
    }
}
