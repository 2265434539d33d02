/*
 * Assembles the uninstall feedback payload from the backend data loaded by AarrrEventTracker, the
 * comments string and several providers. Event type, name, service and data type are not set here;
 * the payload's own defaults supply them.
 */
using System.Globalization;
using Dalrotia.Spotlight.Bootstrapper.Core.Helper;
using DryIocAttributes;

namespace Dalrotia.Spotlight.Bootstrapper.Core.Tracking
{
    [ExportEx(typeof(IUninstallFeedbackBuilder))]
    public class UninstallFeedbackBuilder : IUninstallFeedbackBuilder
    {
        private readonly IBundleDetailsProvider _bundleIdProvider;
        private readonly IExperimentProvider _experimentProvider;
        private readonly IDownloadSourceProvider _downloadSourceProvider;
        private readonly IBootstrapperVersion _bootstrapperVersion;

        public UninstallFeedbackBuilder(IBundleDetailsProvider bundleIdProvider,
            IExperimentProvider experimentProvider,
            IDownloadSourceProvider downloadSourceProvider,
            IBootstrapperVersion bootstrapperVersion)
        {
            _bundleIdProvider = bundleIdProvider;
            _experimentProvider = experimentProvider;
            _downloadSourceProvider = downloadSourceProvider;
            _bootstrapperVersion = bootstrapperVersion;
        }

        /// <summary>
        /// Takes the backend data as given. AarrrEventTracker has already stopped before this call
        /// when the user, device or license value is empty.
        /// </summary>
        public UninstallFeedbackPayload BuildPayload(AarrrEventTracker.AarrrBackendData aarrrBackendData, string comments)
        {
            // The whole tree is built in one initializer. The id is a new hyphenated GUID on each
            // call. Language is the installed OS UI culture name, such as "en-US", not the thread
            // culture. Version is whatever IBootstrapperVersion.ToString returns.
            UninstallFeedbackPayload payload = new UninstallFeedbackPayload()
            {
                Payload = new UninstallFeedbackPayload.Data
                {
                    Id = System.Guid.NewGuid().ToString(),
                    Attributes = new UninstallFeedbackPayload.Attributes
                    {
                        Parameters = new UninstallFeedbackPayload.AttributesParameters
                        {
                            License = aarrrBackendData.LicenseType,
                            DownloadSource = _downloadSourceProvider.GetDownloadSource(),
                            Version = _bootstrapperVersion.ToString(),
                            BundleId = _bundleIdProvider.GetBundleId(),
                            Language = CultureInfo.InstalledUICulture.Name,
                            Text = comments
                        }
                    },
                    Relationships = new UninstallFeedbackPayload.Relationships
                    {
                        Device = new UninstallFeedbackPayload.RelationshipsData
                        {
                            Data = new UninstallFeedbackPayload.RelationshipsDataInfo
                            {
                                Id = aarrrBackendData.DeviceId,
                                Type = "devices"
                            }
                        },
                        User = new UninstallFeedbackPayload.RelationshipsData
                        {
                            Data = new UninstallFeedbackPayload.RelationshipsDataInfo
                            {
                                Id = aarrrBackendData.UserId,
                                Type = "users"
                            }
                        }
                    }
                }
            };

            // The provider already prefers registry values over setup-file ones. This check drops
            // the experiment block when the result still has an empty id or group.
            var experiment = _experimentProvider.GetExperiment();
            if (!string.IsNullOrEmpty(experiment.Id) && !string.IsNullOrEmpty(experiment.Group))
            {
                payload.Payload.Attributes.Experiments = new UninstallFeedbackPayload.AttributesExperiments[]
                {
                    new UninstallFeedbackPayload.AttributesExperiments
                    {
                        // Group repeats the id as a prefix, so id "exp1" with group "B" gives
                        // Group "exp1.B".
                        Id = experiment.Id,
                        Group = $"{experiment.Id}.{experiment.Group}"
                    }
                };
            }

            return payload;
        }
    }
}
