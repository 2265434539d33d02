namespace Dalrotia.OE.WinCore
{
    using System;
    using System.Globalization;
    using System.Reflection;
    using System.Resources;

    /// <summary>
    /// Resource manager that replaces variables such as $(ProductName) in the resource strings it returns.
    /// </summary>
    public class AvResourceManager : ResourceManager
    {
        /// <summary>
        /// Gets a resource manager
        /// </summary>
        /// <param name="path">The path containing the files with the resources.</param>
        /// <param name="assembly">The assembly containing the resources.</param>
        public AvResourceManager(string path, Assembly assembly)
            : base(path, assembly)
        {
        }

        /// <summary>
        /// Replace variables to values assigned at design time, e.g. assembly product name <see cref="AssemblyProductAttribute"/>
        /// </summary>
        /// <param name="result">The result variable contains a concatenation of string.</param>
        /// <returns>The content containing variables.</returns>
        public static string ReplaceVariables(string result)
        {
            // Replaces every occurrence, matched case-sensitively. Any other "$(...)" token stays
            // in the text unchanged. A null argument throws here, so callers must pass a non-null
            // string.
            return result.Replace("$(ProductName)", "Dalrotia Launcher");
        }

        /// <summary>
        /// Allow variables to be used in a resource. For now only a subset of variables are available, e.g. $(ProductName)
        /// </summary>
        /// <param name="name">The name of the resource to get.</param>
        /// <param name="cultureInfo">An object that represents the culture for which the resource is localized. Note that if the resource is not localized for this culture, the lookup will fall back to the parent cultures, and eventually to the default culture of the main assembly.</param>
        /// <returns>The value of the resource localized for culture, 
        ///   or null if <paramref name="name"/> cannot be found in a resource set.</returns>
        public override string GetString(string name, CultureInfo cultureInfo)
        {
            var result = base.GetString(name, cultureInfo);
            // The base lookup returns null for an unknown name, so null is checked before
            // Contains. The "$(" test skips the replace for texts without any variable.
            if (result != null && result.Contains("$("))
            {
                // A text such as "$(Other)" passes the check above but comes back unchanged.
                result = ReplaceVariables(result);
            }

            // This is still null when the name was not found, so callers must handle null.
            return result;
        }
    }
}
