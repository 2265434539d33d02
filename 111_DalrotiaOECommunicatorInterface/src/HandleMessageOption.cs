/*
 * Asynchronous is 0, so it is the default value of this enum.
 */
namespace Dalrotia.OE.Communicator.Interface
{
    public enum HandleMessageOption
    {
        Asynchronous,
        Synchronous,
    }
}
