/*
 * Starts and stops a bundle's deployment and hands out the product deployment for each prototype.
 */
namespace Dalrotia.Connect.Installer.Deployment.Bundle {
	public interface IBundleDeployment
	{
		BundleInfo Bundle { get; }

		void Start();

		void Stop();

		IProductDeployment GetDeployment(AppPrototype prototype);
	}
}
