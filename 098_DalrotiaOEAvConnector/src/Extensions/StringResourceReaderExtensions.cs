/*
 * Reads one string resource by id through a native reader. It starts with a 64-character buffer
 * and retries once with the size the reader reports when the first call fails with a larger size.
 */
namespace Dalrotia.OE.AvConnector.Extensions
{
    using Dalrotia.OE.AvConnector.Interface;

    using System;
    using System.Text;
    using Dalrotia.OE.WinCore.Interface.ComHelpers;

    public static class StringResourceReaderExtensions
    {
        public static string LoadString(this CppInterface<IStringResourceReader> resourceLoader, int id)
        {
            var buffer = new StringBuilder(64);

            var size = buffer.Capacity;
            var res = resourceLoader.Object.LoadString(id, buffer, ref size);

            if (!res && size > buffer.Capacity)
            {
                buffer = new StringBuilder(size);
                if (!resourceLoader.Object.LoadString(id, buffer, ref size))
                    buffer = new StringBuilder(64);
            }

            return buffer.ToString();
        }
    }
}
