/*
 * Splits a download source string on dashes into a source part and an experiment id and group.
 * Fixed default experiment values are substituted when the string does not carry exactly two
 * non-empty experiment parts. Parse is the only way to build an instance, and
 * RegulatedDownloadSource joins the three parts back together.
 */
#region Usings

using System;

#endregion

namespace Dalrotia.Spotlight.Bootstrapper.Core.Helper
{
    #region Class

    public class DownloadSourceInfo
    {
        #region Members

        private const string DefaultExperimentId = "spotlight";
        private const string DefaultExperimentGroup = "default";

        #endregion

        private DownloadSourceInfo(string fullDownloadSource, string source, string experimentId, string experimentGroup)
        {
            FullDownloadSource = fullDownloadSource;
            Source = source;
            Experiment = new ExperimentInfo(experimentId, experimentGroup);
        }

        #region Properties

        public string FullDownloadSource { get; }

        public string Source { get; }

        public ExperimentInfo Experiment { get; }

        #endregion

        #region Methods

        public static DownloadSourceInfo Parse(string fullDownloadSource)
        {
            if (fullDownloadSource == null)
            {
                // Null input keeps FullDownloadSource null but gives an empty Source and the
                // default experiment.
                return new DownloadSourceInfo(null, string.Empty, DefaultExperimentId, DefaultExperimentGroup);
            }

            var downloadSourceParts = fullDownloadSource.Split(new[] {'-'});

            string experimentId;
            string experimentGroup;
            var source = string.Empty;

            if (downloadSourceParts.Length >= 1)
            {
                source = downloadSourceParts[0];
            }

            // Only exactly three parts with a non-empty second and third qualify. "abc-x-y" gives
            // source abc, id x and group y, while "abc-x" or "abc-x-y-z" keep source abc with the
            // default experiment.
            if (downloadSourceParts.Length == 3 && !string.IsNullOrEmpty(downloadSourceParts[1]) &&
                !string.IsNullOrEmpty(downloadSourceParts[2]))
            {
                experimentId = downloadSourceParts[1];
                experimentGroup = downloadSourceParts[2];
            }
            else
            {
                experimentId = DefaultExperimentId;
                experimentGroup = DefaultExperimentGroup;
            }

            return new DownloadSourceInfo(fullDownloadSource, source, experimentId, experimentGroup);
        }

        /// <summary>
        /// Always has three dash-joined parts: "abc-x-y" rejoins unchanged, and a bare "abc" gains
        /// the two default constants.
        /// </summary>
        public string RegulatedDownloadSource => Source + "-" + Experiment.Id + "-" + Experiment.Group;

        #endregion
    }

    #endregion
}
