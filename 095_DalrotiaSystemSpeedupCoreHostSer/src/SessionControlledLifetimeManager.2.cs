/*
 * A Unity container-controlled lifetime manager whose constructor ignores the container passed in.
 */
namespace Dalrotia.SystemSpeedup.Core.Host.Services
{
	using Microsoft.Practices.Unity;

	public class SessionControlledLifetimeManager : ContainerControlledLifetimeManager
	{
		public event ReleaseHandler OnRelease;

		public SessionControlledLifetimeManager(IUnityContainer container)
		{
		}
	}
}
