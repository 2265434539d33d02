/*
 * Builds one uninstall feedback payload per call from the user's reason and comments, plus context
 * from injected providers: license and identities from stored backend data, download source,
 * bootstrapper version, bundle ID, installed UI language and the active experiment. Event type,
 * name and service keep the payload's built-in defaults.
 */
using System;
using System.Globalization;
using Dalrotia.Spotlight.Bootstrapper.Core.Helper;
using DryIocAttributes;

namespace Dalrotia.Spotlight.Bootstrapper.Core.Tracking.Aarrr
{
    [ExportEx(typeof(IFeedbackPayloadBuilder), IfAlreadyExported = IfAlreadyExported.AppendNewImplementation)]
    internal class FeedbackPayloadBuilder : IFeedbackPayloadBuilder
    {
        private readonly IBundleDetails _bundleDetails;
        private readonly IExperimentProvider _experimentProvider;
        private readonly IDownloadSourceProvider _downloadSourceProvider;
        private readonly IBootstrapperVersion _bootstrapperVersion;
        private readonly IBackendData _backendData;

        public FeedbackPayloadBuilder(IBundleDetails bundleDetails,
            IExperimentProvider experimentProvider,
            IDownloadSourceProvider downloadSourceProvider,
            IBootstrapperVersion bootstrapperVersion,
            IBackendData backendData)
        {
            this._bundleDetails = bundleDetails;
            this._experimentProvider = experimentProvider;
            this._downloadSourceProvider = downloadSourceProvider;
            this._bootstrapperVersion = bootstrapperVersion;
            this._backendData = backendData;
        }

        /// <summary>
        /// reasonIndex and comments are copied unchanged into reason_index and text; nothing is
        /// validated here.
        /// </summary>
        public FeedbackPayload BuildPayload(string reason, int reasonIndex, string comments)
        {

            // License, device id and user id come straight from IBackendData, so with empty
            // backend data they can be null or empty and the payload is still built. Language uses
            // the operating system's installed UI culture, for example en-US, not the current
            // thread culture. Each call draws a new Guid for the id, so two payloads built from
            // the same input still differ.
            var payload = new FeedbackPayload
            {
                Payload = new FeedbackPayload.Data
                {
                    Id = Guid.NewGuid().ToString(),
                    Attributes = new FeedbackPayload.Attributes
                    {
                        Parameters = new FeedbackPayload.AttributesParameters
                        {
                            License = this._backendData.LicenseType,
                            DownloadSource = this._downloadSourceProvider.GetDownloadSource(),
                            Version = this._bootstrapperVersion.ToString(),
                            BundleId = this._bundleDetails.BundleId,
                            Language = CultureInfo.InstalledUICulture.Name,
                            Reason = reason,
                            ReasonIndex = reasonIndex,
                            Text = comments
                        }
                    },
                    Relationships = new FeedbackPayload.Relationships
                    {
                        Device = new FeedbackPayload.RelationshipsData
                        {
                            Data = new FeedbackPayload.RelationshipsDataInfo
                            {
                                Id = this._backendData.DeviceId,
                                Type = "devices"
                            }
                        },
                        User = new FeedbackPayload.RelationshipsData
                        {
                            Data = new FeedbackPayload.RelationshipsDataInfo
                            {
                                Id = this._backendData.UserId,
                                Type = "users"
                            }
                        }
                    }
                }
            };

            var experiment = this._experimentProvider.GetExperiment();
            // Experiments is set only when both id and group are non-empty; otherwise it stays
            // null, so the optional member can be absent.
            if (string.IsNullOrEmpty(experiment.Id) == false && string.IsNullOrEmpty(experiment.Group) == false)
            {
                payload.Payload.Attributes.Experiments = new[]
                {
                    new FeedbackPayload.AttributesExperiments
                    {
                        // Group is prefixed with the experiment id: id "exp1" and group "B" give
                        // "exp1.B".
                        Id = experiment.Id,
                        Group = $"{experiment.Id}.{experiment.Group}"
                    }
                };
            }

            // The caller owns the returned object; no state is kept between calls.
            return payload;
        }
    }
}
