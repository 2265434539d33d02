using System;
using System.Linq;
using System.Resources;
using System.Globalization;

namespace Dalrotia.SystemSpeedup.Infrastructure.Common
{
    public interface IResourceService
    {
        /// <summary>
        /// Retrieve a resource
        /// </summary>
        /// <typeparam name="T">Type instantiated from the resource file. Should be a class containing the "Resources" string</typeparam>
        /// <param name="resourceName">Name of the resource to retrieve</param>
        /// <returns>The resource</returns>
        object GetResource<T>(object resourceName) where T : class;

        /// <summary>
        /// Retrieve a resource in a particular culture
        /// </summary>
        /// <typeparam name="T">Type instantiated from the resource file. Should be a class containing the "Resources" string</typeparam>
        /// <param name="resourceName">Name of the resource to retrieve</param>
        /// <param name="cultureInfo">Culture to get the resource in</param>
        /// <returns>The resource</returns>
        object GetResource<T>(object resourceName, CultureInfo cultureInfo) where T : class;
    }
}
