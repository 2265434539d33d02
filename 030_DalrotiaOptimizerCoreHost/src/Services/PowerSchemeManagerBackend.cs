using Dalrotia.Optimizer.Common.Native;
using Dalrotia.Optimizer.Core.Services.Interface;

namespace Dalrotia.Optimizer.Core.Host.Services
{
    /// <summary>
    /// Thin pass-through to the native power scheme API; the scheme strings are passed and returned
    /// unchanged.
    /// </summary>
    public class PowerSchemeManagerBackend : IPowerSchemeManagerBackend
    {
        /// <summary>
        /// get active scheme
        /// </summary>
        /// <returns>result</returns>
        public string GetActiveScheme()
        {
            return ApiPowerScheme.PowerSchemeV1GetActive();
        }

        /// <summary>
        /// get all schemes
        /// </summary>
        /// <returns>result</returns>
        public string GetSchemeList()
        {
            return ApiPowerScheme.PowerSchemeV1GetAll();
        }

        /// <summary>
        /// set active scheme
        /// </summary>
        public void SetActiveScheme(string scheme)
        {
            ApiPowerScheme.PowerSchemeV1SetActive(scheme);
        }
    }
}
