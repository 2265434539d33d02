/*
 * Creates the deployment object that carries out one product's installation from its product info.
 */
namespace Dalrotia.Connect.Installer.Deployment
{
    public interface IProductDeploymentFactory
    {
        IProductDeployment Create(IProductInfo productInfo);
    }
}
