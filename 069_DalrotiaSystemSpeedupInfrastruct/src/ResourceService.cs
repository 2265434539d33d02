/*
 * Loads resources through a ResourceManager whose base name is T's Namespace.Name in T's assembly.
 * It looks up the resource name's string form in the given culture, and the lookup falls back
 * through satellite assemblies to the neutral resources.
 */
using System;
using System.Linq;
using System.Resources;

//connected to the builtin resource manager / needs satellite assemblies with translations

namespace Dalrotia.SystemSpeedup.Infrastructure.Common
{
    public class ResourceService : IResourceService
    {
        public virtual object GetResource<T>(object resourceName) where T : class
        {
            // Uses the thread's CurrentCulture, not its CurrentUICulture.
            return GetResource<T>(resourceName, System.Threading.Thread.CurrentThread.CurrentCulture);
        }

        public virtual object GetResource<T>(object resourceName, System.Globalization.CultureInfo cultureInfo) where T : class
        {
            System.Reflection.Assembly l_resourceAssembly = typeof(T).Assembly;
            string l_assemblyName = l_resourceAssembly.GetName().Name;
            ResourceManager l_rm = new ResourceManager(String.Join(".", typeof(T).Namespace, typeof(T).Name), l_resourceAssembly);

            return l_rm.GetObject(resourceName.ToString(), cultureInfo);
        }
    }
}
