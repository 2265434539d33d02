/*
 * Start and stop contract for a pipe host that also exposes its pipe name.
 */
namespace Dalrotia.PrivacyPal.Infrastructure.Communication.Pipes
{
  public interface IHostPipeService : INamedPipeService
  {
    void Start();
    void Stop();
  }
}
