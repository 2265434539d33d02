/*
 * Gives the bootstrapper version as a Version and redeclares ToString for its text form.
 */
namespace Dalrotia.Spotlight.Bootstrapper.Core.Helper
{
    using System;

    public interface IBootstrapperVersion
    {
        Version Value { get; }

        string ToString();
    }
}
