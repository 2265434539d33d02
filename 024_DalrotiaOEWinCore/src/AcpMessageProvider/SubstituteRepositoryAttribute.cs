/*
 * Marks a class as a MEF export under the fixed "SubstituteRepository" contract name, and carries
 * the host and path that GetResourceLocation turns into a ResourceLocation.
 */
using System.ComponentModel.Composition;
using Dalrotia.Acp;

namespace Dalrotia.OE.WinCore.AcpMessageProvider
{
    public class SubstituteRepositoryAttribute : ExportAttribute
    {
        public SubstituteRepositoryAttribute()
            : base(Contract)
        {
        }

        public string Host { get; set; }

        public string Path { get; set; }

        /// <summary>
        /// Each call builds a new location, and null Host or Path values pass through unchanged.
        /// </summary>
        public ResourceLocation GetResourceLocation()
        {
            return new ResourceLocation { Host = Host, Path = Path };
        }

        public const string Contract = "SubstituteRepository";
    }
}
