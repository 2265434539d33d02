#region

using System;
using Microsoft.Practices.Unity;

#endregion

namespace Dalrotia.Optimizer.Core.Host.Services
{
    /// <summary>
    /// Derives from Unity's ContainerControlledLifetimeManager and adds an OnRelease event with
    /// custom accessors; the container passed to the constructor is not used.
    /// </summary>
    public class SessionControlledLifetimeManager : ContainerControlledLifetimeManager
    {
        public event ReleaseHandler OnRelease
        {
            add { throw new NotSupportedException(); }
            remove { }
        }

        public SessionControlledLifetimeManager(IUnityContainer container)
            : base()
        {
        }
    }
}
