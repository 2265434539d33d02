/*
 * Answers whether the file at a given path passes verification.
 */
namespace Dalrotia.OE.ServiceHost
{
    public interface IAssemblyLoadVerifier
    {
        bool IsVerifiedFile(string path);
    }
}
