/*
 * Declares an internal DefragmenterService class with no members.
 */
namespace Dalrotia.Client.Communication
{
    class DefragmenterService
    {
    }
}
