/*
 * Declares an empty internal BusinessService class in a separate namespace, with no members.
 */
namespace Dalrotia.WindowsService.Domain.Business
{
    class BusinessService
    {
    }
}
