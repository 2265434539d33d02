/*
 * Turns one app's deployment progress into an overall bundle percentage. The shares of the states
 * already recorded in finishedInstallations are summed, and then the current state's share is
 * added, scaled by that app's own progress. The shares come from DeploymentProgressSettings, where
 * each app's state weights are already multiplied by that app's part of the total.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Dalrotia.Mixpanel;


namespace Dalrotia.Connect.Installer
{
	public class BundleDeploymentProgressCalculator
	{
		private readonly DeploymentProgressSettings deploymentProgresSettings;

		public BundleDeploymentProgressCalculator(DeploymentProgressSettings deploymentProgresSettings)
		{
			this.deploymentProgresSettings = deploymentProgresSettings;
		}

		public float GetProgress(AppDeploymentProgressEventArgs appDeploymentProgress,
			Dictionary<AppPrototype, List<AppDeploymentState>> finishedInstallations)
		{
			var appPrototype = appDeploymentProgress.ProductInfo.Prototype;
			float progress = this.CalculateInitialProgress(appDeploymentProgress, finishedInstallations, appPrototype);

			Dictionary<AppDeploymentState, float> deploymentPercentages = null;

			if (this.deploymentProgresSettings.TryGetDeploymentProgressSetting(appPrototype, out deploymentPercentages))
			{
				float percentFromTotal = 0;

				if (deploymentPercentages.TryGetValue(appDeploymentProgress.AppDeploymentState, out percentFromTotal))
				{
					// For example, with Antivirus Downloading and Installing recorded (52.5 + 17.5
					// = 70) and Vpn Downloading at Progress 50 with a share of 24, the result is
					// 70 + 50 × 0.24 = 82.
					return progress + appDeploymentProgress.Progress * (percentFromTotal / 100);
				}
			}

			// A state with no share, such as Finished or Skipped, adds nothing beyond the recorded
			// states.
			return progress;
		}

		/// <summary>
		/// total progress of currently deploying product is not calculated
		/// </summary>
		/// <returns>The initial progress.</returns>
		/// <param name="appDeploymentProgress">App deployment progress.</param>
		/// <param name="finishedInstallations">Finished installations.</param>
		/// <param name="appPrototype">Product.</param>
		private float CalculateInitialProgress(AppDeploymentProgressEventArgs appDeploymentProgress,
		                                       Dictionary<AppPrototype, List<AppDeploymentState>> finishedInstallations, AppPrototype appPrototype)
		{
			float progress = 0;

			foreach (var installationInfo in finishedInstallations)
			{
				Dictionary<AppDeploymentState, float> setup = null;

				if (this.deploymentProgresSettings.TryGetDeploymentProgressSetting(installationInfo.Key, out setup))
				{
					List<AppDeploymentState> states = installationInfo.Value;

					// For the app in progress, every entry equal to its current state is dropped,
					// so that share is counted only once, scaled, in GetProgress.
					if (installationInfo.Key == appPrototype)
					{
						// we need to exclude current progress calculation
						states = states.Where(state => state != appDeploymentProgress.AppDeploymentState).ToList();
					}

					// States missing from the app's setup add 0, and a state listed twice is
					// counted twice.
					progress += states.Sum(state => setup.ContainsKey(state) ? setup[state] : 0);
				}
			}

			return progress;
		}
	}
}
