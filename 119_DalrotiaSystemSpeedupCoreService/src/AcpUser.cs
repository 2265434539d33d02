/*
 * Plain data holder for a user's first and last name, email address and language.
 */
namespace Dalrotia.SystemSpeedup.Core.Services.Interface
{
    public class AcpUser
    {
        public string FirstName;
        public string LastName;
        public string Email;
        public string Language;
    }
}
