using System.Collections.Generic;
using System.Linq;
using Dalrotia.Mixpanel;


namespace Dalrotia.Connect.Installer
{
	/// <summary>
	/// The main aim if this clas is to provide %progress% which any product deployment forms during installation progress.
	/// </summary>
	public class DeploymentProgressSettings
	{
		/// <summary>
		/// Amount of progress to give %progress% from.
		/// </summary>
		private Dictionary<AppPrototype, float> percentageFromTotalProgress = new Dictionary<AppPrototype, float>
		{
			{ AppPrototype.Antivirus, 70 },
			{ AppPrototype.Vpn, 30 }
		};

		/// <summary>
		/// This dictionary specifies how to scale installation state.
		/// </summary>
		private Dictionary<AppPrototype, Dictionary<AppDeploymentState, float>> deploymentProgressSetup = new Dictionary<AppPrototype, Dictionary<AppDeploymentState, float>>
		{
			{
				AppPrototype.Antivirus,

				new Dictionary<AppDeploymentState, float>
				{
					{ AppDeploymentState.Downloading, 75 },
					{ AppDeploymentState.Installing, 25 },
				}
			},
			{
				AppPrototype.Vpn,

				new Dictionary<AppDeploymentState, float>
				{
					{ AppDeploymentState.Downloading, 80 },
					{ AppDeploymentState.Installing, 20 },
				}
			}
		};

		private readonly IList<AppPrototype> appsToDeploy;

		/// <summary>
		/// Products left out of appsToDeploy are dropped. The share of total progress must be
		/// normalised before the per-phase weights are scaled, because scaling reads the normalised
		/// shares.
		/// </summary>
		public DeploymentProgressSettings(IList<AppPrototype> appsToDeploy)
		{
			this.appsToDeploy = appsToDeploy;
			this.AdjustPercentageFromTotalProgress();
			this.AdjustDeploymentProgressSetup();
		}

		/// <summary>
		/// Scales each product's phase weights, which add to 100, by that product's share of the
		/// total. Example: Antivirus 75/25 at a 70% share gives 52.5/17.5.
		/// </summary>
		private void AdjustDeploymentProgressSetup()
		{
			// FIRST: remove not existing apps
			this.deploymentProgressSetup = this.deploymentProgressSetup.Where(o => this.appsToDeploy.Contains(o.Key))
				.ToDictionary(p => p.Key, p => p.Value);

			// SECOND: adjust 
			foreach (var product in this.deploymentProgressSetup.Keys.ToList())
			{
				float percentageFromTotal;

				if (this.percentageFromTotalProgress.TryGetValue(product, out percentageFromTotal))
				{
					foreach (var key in this.deploymentProgressSetup[product].Keys.ToList())
					{
						this.deploymentProgressSetup[product][key] *= percentageFromTotal / 100;
					}
				}
			}
		}

		/// <summary>
		/// Rescales the remaining product shares so they add to 100. Example: antivirus alone goes
		/// from 70 to 100. If no listed product is deployed, total is 0 and the multiplier becomes
		/// infinity.
		/// </summary>
		private void AdjustPercentageFromTotalProgress()
		{
			// FIRST: remove not existing apps
			this.percentageFromTotalProgress = this.percentageFromTotalProgress.Where(o => this.appsToDeploy.Contains(o.Key))
				.ToDictionary(p => p.Key, p => p.Value);

			// SECOND: adjust values to total progress	  
			float total = this.percentageFromTotalProgress.Sum(o => o.Value);

			var multiplier = 100 / total;

			foreach (var product in this.percentageFromTotalProgress.Keys.ToList())
			{
				this.percentageFromTotalProgress[product] *= multiplier;
			}
		}

		/// <summary>
		/// Tries to get the deployment progress setting.
		/// </summary>
		/// <returns><c>true</c>, if deployment progress setting was gotten, <c>false</c> otherwise.</returns>
		/// <param name="prototype">Prototype.</param>
		/// <param name="deploymentProgressSettings">Deployment progress settings.</param>
		public bool TryGetDeploymentProgressSetting(AppPrototype prototype, out Dictionary<AppDeploymentState, float> deploymentProgressSettings)
		{
			return this.deploymentProgressSetup.TryGetValue(prototype, out deploymentProgressSettings);
		}
	}
}
