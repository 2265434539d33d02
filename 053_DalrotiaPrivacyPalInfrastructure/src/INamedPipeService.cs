/*
 * Contract that exposes only the settable name of a named pipe.
 */
namespace Dalrotia.PrivacyPal.Infrastructure.Communication.Pipes
{
  public interface INamedPipeService
  {
    string PipeName { get; set; }
  }
}
