/*
 * Event data for deployment progress: the product, the state and the stage progress are fixed at
 * construction. TotalProgress is the only settable property, and BundleDeployment fills it with
 * bundle-wide progress before forwarding the event. The generic subclass adds one payload, such as
 * download statistics or an ErrorInfo.
 */
using System;

namespace Dalrotia.Connect.Installer
{
    public class AppDeploymentProgressEventArgs : EventArgs
    {
        public AppDeploymentProgressEventArgs(IAppInfo productInfo, AppDeploymentState state, float progress)
        {
            this.ProductInfo = productInfo;
            this.AppDeploymentState = state;
            this.Progress = progress;
        }

        public IAppInfo ProductInfo { get; private set; }
        public AppDeploymentState AppDeploymentState { get; private set; }
        public float Progress { get; private set; }

        public float TotalProgress { get; set; }
    }

    public class AppDeploymentProgressEventArgs<T> : AppDeploymentProgressEventArgs
    {
        public AppDeploymentProgressEventArgs(IAppInfo productInfo, AppDeploymentState state, float progress, T extraInfo) : base(productInfo, state, progress)
        {
            this.ExtraInfo = extraInfo;
        }

        public T ExtraInfo { get; private set; }
    }
}
