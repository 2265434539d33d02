/*
 * Extends Unity's container-controlled lifetime manager with an OnRelease event, which
 * ServiceLifetimeSessionManager subscribes to during release.
 */
using System.Runtime.CompilerServices;
using Microsoft.Practices.Unity;

namespace Dalrotia.SystemSpeedup.Core.Host.Services
{
    public class SessionControlledLifetimeManager : ContainerControlledLifetimeManager
    {
        public event ReleaseHandler OnRelease;

        public SessionControlledLifetimeManager(IUnityContainer container)
            : base()
        {
        }
    }
}
