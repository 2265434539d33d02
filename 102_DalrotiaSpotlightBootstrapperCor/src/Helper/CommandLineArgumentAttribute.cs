using System;

namespace Dalrotia.Spotlight.Bootstrapper.Core.Helper
{
    /// <summary>
    /// Attribute that specifies which command line parameter belongs to a property
    /// </summary>
    /// <seealso cref="Attribute" />
    [AttributeUsage(AttributeTargets.Property)]
    public class CommandLineArgumentAttribute : Attribute
    {
        /// <summary>
        /// Command line parameter name bound to the decorated property.
        /// </summary>
        public string Name { get; set; }

        public CommandLineArgumentAttribute(string name)
        {
            Name = name;
        }
    }
}
