using System.Threading.Tasks;

namespace Dalrotia.Connect.Installer.Deployment.Licensing
{
    /// <summary>
    /// Writes account information with elevated privileges.
    /// </summary>
    public interface IElevatedAccountInfoWriter
    {
        /// <summary>
        /// The returned task completes when the elevated write ends.
        /// </summary>
        Task WriteAsync(AccountInfoModel accountInfoModel);
    }
}
