/*
 * Builds one AppDeployment per app, each with its own downloader and installer, while the
 * signature checker, authorization context and tracker given to the constructor are shared by
 * every deployment.
 */
using Dalrotia.Connect.Installer.Telemetry;
using Dalrotia.FileDownloader;


namespace Dalrotia.Connect.Installer
{
	public class AppDeploymentFactory : IAppDeploymentFactory
	{
		private readonly IPackageSignatureChecker packageSignatureChecker;
		private readonly IAuthorizationContext authorizationContext;
		private readonly IAppDeploymentTracker appDeploymentTracker;

		public AppDeploymentFactory(IPackageSignatureChecker packageSignatureChecker, IAuthorizationContext authorizationContext, IAppDeploymentTracker appDeploymentTracker)
		{
			this.appDeploymentTracker = appDeploymentTracker;
			this.authorizationContext = authorizationContext;
			this.packageSignatureChecker = packageSignatureChecker;
		}

		public IAppDeployment Create(IAppInfo appInfo)
		{
			// The downloader's SomeDownloadCache stores nothing on Add and returns null from Get,
			// so no cached file is ever reused; MaxAttempts is set to 10.
			return new AppDeployment(appInfo, new Dalrotia.FileDownloader.FileDownloader(new SomeDownloadCache()) {MaxAttempts = 10}, new AppInstaller(
				new AppInstallerMessageReceiver(), this.authorizationContext, this.packageSignatureChecker), this.appDeploymentTracker, this.authorizationContext);
		}
	}
}
