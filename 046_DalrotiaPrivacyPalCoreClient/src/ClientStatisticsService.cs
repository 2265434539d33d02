/*
 * Client proxy for the statistics host: GetWaveScores forwards its arguments through SendRequest
 * and returns the host's typed reply.
 */
using System;
using System.Reflection;
using Dalrotia.PrivacyPal.Core.Contracts;

namespace Dalrotia.PrivacyPal.Core.Client
{
    public class ClientStatisticsService : ClientBaseService, IStatisticsServiceClient
    {
        protected override Type HostServiceType
        {
            get
            {
                return typeof(IStatisticsServiceHost);
            }
        }

        public WaveScoresResponse GetWaveScores(WaveScoresArgs args)
        {
            return SendRequest<WaveScoresResponse>(args, MethodBase.GetCurrentMethod());
        }
    }
}
