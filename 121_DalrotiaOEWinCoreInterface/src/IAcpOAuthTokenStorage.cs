/*
 * Contract for saving, loading back and deleting one AcpOAuthToken.
 */
namespace Dalrotia.OE.WinCore.Interface
{
    public interface IAcpOAuthTokenStorage
    {
        void SaveToken(AcpOAuthToken acpOAuthToken);

        AcpOAuthToken LoadToken();

        void DeleteToken();
    }
}
