/*
 * Reads a certificate's Subject without letting an exception escape. A null certificate or any
 * failure gives false and an empty subject.
 */
using System.Security.Cryptography.X509Certificates;

namespace Dalrotia.Spotlight.Bootstrapper.Engine.Execution.Installation
{
    public static class X509Certificate2Extensions
    {
        public static bool TryGetSubject(this X509Certificate2 certificate, out string subject)
        {
            try
            {
                subject = certificate.Subject;
                return true;
            }
            catch
            {
                subject = string.Empty;
                return false;
            }
        }
    }
}
