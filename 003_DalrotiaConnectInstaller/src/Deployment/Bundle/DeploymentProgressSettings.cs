/*
 * Builds the per-state progress weights that BundleDeploymentProgressCalculator uses for one
 * bundle. Each product's share of the whole bar starts from fixed percentages, is cut down to the
 * products and licenses actually deployed, and is rescaled so the shares add to 100. Each deployed
 * app then gets a state table: the licensed one if its license is deployed too. License-only
 * entries get a single ApplyLicense state. Every table's weights are multiplied by that product's
 * share. The constructor runs both steps in that order, because the second reads the rescaled
 * shares.
 */
using System.Collections.Generic;
using System.Linq;

namespace Dalrotia.Connect.Installer.Deployment.Bundle
{
    public class DeploymentProgressSettings
    {
        /// <summary>
        /// Raw shares of the total bar per product. The constructor replaces it with the filtered,
        /// rescaled dictionary.
        /// </summary>
        private  Dictionary<AppPrototype, float> percentageFromTotalProgress = new Dictionary<AppPrototype, float>
        {
            {AppPrototype.Antivirus, 70}, 
            {AppPrototype.Vpn, 25}, 
            {AppPrototype.SafeSearch, 2},
            {AppPrototype.Abs, 3}
        };
        
        /// <summary>
        /// Weights within one product, as percent of that product, each table summing to 100.
        /// </summary>
        private readonly Dictionary<AppPrototype, Dictionary<ProductDeploymentState, float>> deploymentProgressSetupWithoutLicense =
            new Dictionary<AppPrototype, Dictionary<ProductDeploymentState, float>>
            {
                {
                    AppPrototype.Antivirus, new Dictionary<ProductDeploymentState, float>
                    {
                        {ProductDeploymentState.Downloading, 75.0f},
                        {ProductDeploymentState.Installing, 25.0f}
                    }
                },
                {
                    AppPrototype.Vpn, new Dictionary<ProductDeploymentState, float>
                    {
                        {ProductDeploymentState.Downloading, 80.0f},
                        {ProductDeploymentState.Installing, 20.0f}
                    }
                },
                {
                    AppPrototype.SafeSearch, new Dictionary<ProductDeploymentState, float>
                    {
                        {ProductDeploymentState.Installing, 100.0f},
                    }
                },
                {
                    AppPrototype.Abs, new Dictionary<ProductDeploymentState, float>
                    {
                        {ProductDeploymentState.Installing, 100.0f}
                    }
                }
            };

        /// <summary>
        /// Same tables with a license step that takes part of the download and install weight.
        /// </summary>
        private readonly Dictionary<AppPrototype, Dictionary<ProductDeploymentState, float>> deploymentProgressSetupWithLicense =
            new Dictionary<AppPrototype, Dictionary<ProductDeploymentState, float>>
            {
                {
                    AppPrototype.Antivirus, new Dictionary<ProductDeploymentState, float>
                    {
                        {ProductDeploymentState.Downloading, 70.0f},
                        {ProductDeploymentState.Installing, 20.0f},
                        {ProductDeploymentState.ApplyLicense, 10.0f}
                    }
                },
                {
                    AppPrototype.Vpn, new Dictionary<ProductDeploymentState, float>
                    {
                        {ProductDeploymentState.Downloading, 70.0f},
                        {ProductDeploymentState.Installing, 20.0f},
                        {ProductDeploymentState.ApplyLicense, 10.0f}
                    }
                },
                
                {
                    AppPrototype.SafeSearch, new Dictionary<ProductDeploymentState, float>
                    {
                        {ProductDeploymentState.Installing, 100.0f},
                    }
                },
                {
                    AppPrototype.Abs, new Dictionary<ProductDeploymentState, float>
                    {
                        {ProductDeploymentState.Installing, 100f}
                    }
                }
            };

        /// <summary>
        /// Final table keyed by prototype, holding each state's weight as a percent of the whole
        /// bundle.
        /// </summary>
        private readonly  Dictionary<AppPrototype, Dictionary<ProductDeploymentState, float>>
            deploymentProgressSetup = new Dictionary<AppPrototype, Dictionary<ProductDeploymentState, float>>();
        
        private readonly IList<AppPrototype> appsToDeploy;
        private readonly IList<AppPrototype> licensesToDeploy;
        
        public DeploymentProgressSettings(IList<AppPrototype> appsToDeploy,
            IList<AppPrototype> licensesToDeploy)
        {
            this.appsToDeploy = appsToDeploy;
            this.licensesToDeploy = licensesToDeploy;
            AdjustPercentageFromTotalProgress();
            AdjustDeploymentProgressSetup();
        }

        private void AdjustDeploymentProgressSetup()
        {
            foreach (var app in appsToDeploy)
            {
                if (licensesToDeploy.Contains(app))
                {
                    // Adds the template dictionary by reference, so the scaling below changes this
                    // instance's template in place. A prototype missing from the template throws
                    // KeyNotFoundException, and a duplicate in appsToDeploy makes Add throw.
                    deploymentProgressSetup.Add(app, deploymentProgressSetupWithLicense[app]);
                }
                else
                {
                    deploymentProgressSetup.Add(app, deploymentProgressSetupWithoutLicense[app]);
                }
            }

            foreach (var license in licensesToDeploy)
            {
                if (!appsToDeploy.Contains(license))
                {
                    // A license for an app that isn't being installed counts only its license
                    // step, as 100% of its share.
                    deploymentProgressSetup.Add(license, new Dictionary<ProductDeploymentState, float>()
                    {
                        {ProductDeploymentState.ApplyLicense, 100}
                    });
                }
            }

            foreach (var deploymentType in deploymentProgressSetup.Keys.ToList())
            {
                // Prototypes with no share are left unscaled.
                if (percentageFromTotalProgress.TryGetValue(deploymentType, out var percantageOfAppDeployment))
                {
                    foreach (var state in deploymentProgressSetup[deploymentType].Keys.ToList())
                    {
                        // Example: Antivirus and Vpn both deployed and licensed give shares of
                        // about 73.68 and 26.32, so Antivirus Downloading becomes 70 * 0.7368 ≈
                        // 51.58.
                        deploymentProgressSetup[deploymentType][state] *= (percantageOfAppDeployment / 100f);
                    }
                }
            }
            
        }

        private void AdjustPercentageFromTotalProgress()
        {
            // Keeps only prototypes that are installed or licensed.
            percentageFromTotalProgress = percentageFromTotalProgress
                .Where(o => appsToDeploy.Contains(o.Key) || licensesToDeploy.Contains(o.Key))
                .ToDictionary(p => p.Key, p => p.Value);

            var currentSum = percentageFromTotalProgress.Sum(o => o.Value);
            // Example: Antivirus and Vpn sum to 95, so the factor is 100 / 95 ≈ 1.0526. An empty
            // set sums to 0 and gives infinity, but then there are no shares left to scale.
            var coeficientToEqualOneHundredPercent = 100 / currentSum;
            foreach (var deploymentType in percentageFromTotalProgress.Keys.ToList())
            {
                percentageFromTotalProgress[deploymentType] *= coeficientToEqualOneHundredPercent;
            }
        }

        public bool TryGetDeploymentProgressSetting(AppPrototype prototype,
            out Dictionary<ProductDeploymentState, float> deploymentProgressSettings)
        {
            // Returns false for prototypes that are in neither list.
            return deploymentProgressSetup.TryGetValue(prototype, out deploymentProgressSettings);
        }
    }
}
