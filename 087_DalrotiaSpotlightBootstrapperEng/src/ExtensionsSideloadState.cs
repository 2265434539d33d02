/*
 * Tracks which extension packages have finished side loading, guarding a package-to-flag map with
 * a lock so completion reports and IsFinished checks can come from different callers.
 */
using System.Collections.Generic;
using System.Linq;
using Dalrotia.Spotlight.Bootstrapper.Engine.Configuration;
using Dalrotia.Spotlight.Bootstrapper.Engine.Helper;

namespace Dalrotia.Spotlight.Bootstrapper.Engine
{
    public class ExtensionsSideloadState
    {
        private readonly Dictionary<ExtensionPackageInfo, bool> _innerStates;

        private readonly Lock _lock = new Lock();

        public ExtensionsSideloadState(IEnumerable<ExtensionPackageInfo> extensionPackages = null)
        {
            // Every package starts as not completed, and duplicate packages make ToDictionary
            // throw.
            this._innerStates = extensionPackages?.ToDictionary(package => package, package => false) ??
                                new Dictionary<ExtensionPackageInfo, bool>();
        }

        /// <summary>
        /// All is true on an empty map, so with no extensions this reports finished at once.
        /// </summary>
        public bool IsFinished => this._lock.Locked(() => this._innerStates.All(pair => pair.Value));

        public void MarkCompleted(ExtensionPackageInfo package)
        {
            this._lock.Locked(() =>
            {
                // Packages not given at construction are ignored, and repeated reports leave the
                // flag true.
                if (this._innerStates.ContainsKey(package))
                {
                    this._innerStates[package] = true;
                }
            });
        }
    }
}
