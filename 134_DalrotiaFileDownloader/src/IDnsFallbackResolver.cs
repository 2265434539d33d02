/*
 * Defines a single-method contract that maps one Uri to another.
 */
namespace Dalrotia.FileDownloader
{
    using System;
    using System.Net.Cache;

    public interface IDnsFallbackResolver
    {
        Uri Resolve(Uri uri);
    }
}
