using System;

namespace Dalrotia.SystemSpeedup.SpeedupService.Services
{
    /// <summary>
    /// Custom EventArgs Class to wrap Service Start args.
    /// </summary>
    public class ServiceStartEventArgs : EventArgs
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ServiceStartEventArgs"/> class.
        /// </summary>
        /// <param name="args">The args.</param>
        public ServiceStartEventArgs(string[] args)
        {
            // The array reference is stored as given, so subscribers share one array and changes
            // made by one are seen by the others.
            this.Args = args;
        }

        /// <summary>
        /// Gets the args.
        /// </summary>
        /// <value>
        /// The args.
        /// </value>
        public string[] Args { get; private set; }
    }
}
