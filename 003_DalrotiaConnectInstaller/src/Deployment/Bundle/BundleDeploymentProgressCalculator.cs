/*
 * Turns one product's state event into a bundle-wide percentage. Weights come from
 * DeploymentProgressSettings and are already scaled to each product's share of the total. The
 * weights of every state recorded so far form the base, and the current state's weight times its
 * own progress fraction is added on top.
 */
using System.Collections.Generic;
using System.Linq;

namespace Dalrotia.Connect.Installer.Deployment.Bundle
{
    public class BundleDeploymentProgressCalculator
    {
        private readonly DeploymentProgressSettings deploymentProgresSettings;

        public BundleDeploymentProgressCalculator(DeploymentProgressSettings deploymentProgresSettings)
        {
            this.deploymentProgresSettings = deploymentProgresSettings;
        }

        public float GetProgress(ProductDeploymentProgressEventArgs deploymentProgress,
            Dictionary<AppPrototype, List<ProductDeploymentState>> finishedInstallations)
        {
            var appPrototype = deploymentProgress.ProductInfo.Prototype;
            var initialProgress = CalculateInitialProgress(deploymentProgress, finishedInstallations, appPrototype);

            if (deploymentProgresSettings.TryGetDeploymentProgressSetting(appPrototype, out var progressSetting))
            {
                var currentProgressStateInfo = 0f;
                if (progressSetting.TryGetValue(deploymentProgress.AppDeploymentState, out currentProgressStateInfo))
                {
                    // Example: with a weight of 75 for the current state and Progress 40, 40 *
                    // 0.75 = 30 is added to the base; at Progress 100 the full 75 is added.
                    return initialProgress + (deploymentProgress.Progress * (currentProgressStateInfo / 100f)); 
                }
            }
            
            // Products or states with no setting contribute only the base.
            return initialProgress;
        }

        private float CalculateInitialProgress(ProductDeploymentProgressEventArgs deploymentProgress,
            Dictionary<AppPrototype, List<ProductDeploymentState>> finishedInstallations, AppPrototype appPrototype)
        {
            float initialProgress = 0f;
            foreach (var finishedInstallation in finishedInstallations)
            {
                if (deploymentProgresSettings.TryGetDeploymentProgressSetting(
                    finishedInstallation.Key,
                    out var setup))
                {
                    var productDeploymentStates = finishedInstallation.Value;
                    if (finishedInstallation.Key == appPrototype)
                    {
                        // The current state is already in the recorded list. It is left out of the
                        // base so it isn't counted both whole and partially.
                        productDeploymentStates = productDeploymentStates
                            .Where(state => state != deploymentProgress.AppDeploymentState)
                            .ToList();
                    }

                    // States with no weight in the settings, such as any state not in the table,
                    // add zero.
                    initialProgress += productDeploymentStates
                        .Sum(state => setup.ContainsKey(state) ? setup[state] : 0.0f);
                }
            }
            
            return initialProgress;
        }
    }
}
