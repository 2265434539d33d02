/*
 * Contract for counting received and shown ipm messages per campaign id.
 */
namespace Dalrotia.OE.WinCore.Interface
{
    public interface IIpmCounter
    {
        void CountIpmRecieved(string campaignId);

        void CountIpmShown(string campaignId);
    }
}
