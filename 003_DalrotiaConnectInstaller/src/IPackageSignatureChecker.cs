/*
 * Contract that checks a package file's signature and returns a PackageSignatureCheckResult.
 */
namespace Dalrotia.Connect.Installer
{
    public interface IPackageSignatureChecker
    {
        PackageSignatureCheckResult IsDalrotiaSignedPackage(string file);
    }
}
