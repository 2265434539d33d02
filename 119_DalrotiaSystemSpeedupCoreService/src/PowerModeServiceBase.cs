/*
 * Defines a callback that receives a power mode with a scheme string.
 */
namespace Dalrotia.SystemSpeedup.Core.Services.Interface
{
    public delegate void OnQueryCurrentModeHandler(PowerMode powerMode, string schemeGuid);
}
