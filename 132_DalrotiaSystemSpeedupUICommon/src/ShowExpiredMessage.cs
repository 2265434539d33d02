/*
 * Plain message object with a single public flag and no behavior.
 */
namespace Dalrotia.SystemSpeedup.UI.Common
{
    public class ShowExpiredMessage
    {
        public bool ForceShow;
    }
}
