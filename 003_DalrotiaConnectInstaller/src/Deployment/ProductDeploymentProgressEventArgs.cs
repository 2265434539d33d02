/*
 * Event data for one product's deployment step. Product, state and that product's progress are
 * fixed at construction, and TotalProgress stays settable afterwards. The generic subclass adds
 * state-specific extra data, which listeners recover with a type pattern such as the download
 * check in the progress view.
 */
using System;

namespace Dalrotia.Connect.Installer.Deployment
{
    public class ProductDeploymentProgressEventArgs : EventArgs
    {
        public ProductDeploymentProgressEventArgs(IProductInfo productInfo, ProductDeploymentState state, float progress)
        {
            ProductInfo = productInfo;
            AppDeploymentState = state;
            Progress = progress;
        }

        public IProductInfo ProductInfo { get; private set; }

        public ProductDeploymentState AppDeploymentState { get; }

        public float Progress { get; }

        public float TotalProgress { get; set; }
    }
	
	public class ProductDeploymentProgressEventArgs<T> : ProductDeploymentProgressEventArgs
    {
        public ProductDeploymentProgressEventArgs(IProductInfo productInfo, ProductDeploymentState state, float progress, T extraInfo) : base(productInfo, state, progress)
        {
            ExtraInfo = extraInfo;
        }

        public T ExtraInfo { get; private set; }
    }
}
