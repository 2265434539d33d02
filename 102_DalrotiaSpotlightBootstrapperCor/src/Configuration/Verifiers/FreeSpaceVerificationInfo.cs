/*
 * Stores a free-space minimum in gigabytes and converts it to bytes in 1024-based units, e.g. 2
 * gives 2,147,483,648 bytes.
 */
using Dalrotia.Spotlight.Bootstrapper.Engine.Configuration;

namespace Dalrotia.Spotlight.Bootstrapper.Core.Configuration.Verifiers
{
  public class FreeSpaceVerificationInfo : IVerificationInfo
  {
    public FreeSpaceVerificationInfo(double minFreeSpaceInGigabytes) => this.MinFreeSpaceInGigabytes = minFreeSpaceInGigabytes;

    public double MinFreeSpaceInGigabytes { get; }

    public double MinFreeSpaceInBytes => 1024.0 * 1024.0 * 1024.0 * this.MinFreeSpaceInGigabytes;
  }
}
