/*
 * A serializable exception type that adds no members of its own; each constructor passes its
 * arguments straight to the Exception base class.
 */
using System;

namespace Dalrotia.Connect.Installer.Deployment.Bundle.Exceptions
{
    [Serializable]
    public class OnlineBundleResolverException : Exception
    {
        public OnlineBundleResolverException() : base()
        {
        }

        public OnlineBundleResolverException(string message) : base(message)
        {
        }

        public OnlineBundleResolverException(string message, Exception innerException) : base(message, innerException)
        {
        }

        /// <summary>
        /// Serialization formatters call this signature to rebuild an instance from stored data. It
        /// is protected so subclasses can chain to it.
        /// </summary>
        protected OnlineBundleResolverException(
            System.Runtime.Serialization.SerializationInfo info,
            System.Runtime.Serialization.StreamingContext context) : base(info, context)
        {
        }
    }
}
