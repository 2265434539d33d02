/*
 * Contract with three reporting calls, for a heartbeat, an app open and a used feature, each
 * returning a DefaultResponse.
 */
namespace Dalrotia.SystemSpeedup.Core.Services.Interface
{
    public interface IAarrrEventServiceBase
    {
        DefaultResponse Heartbeat();
        DefaultResponse AppOpen();
        DefaultResponse FeatureUsed(Arguments.FeatureUsedArgs args);
    }
}
