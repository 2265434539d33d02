/*
 * Keeps an install progress offset in the bootstrapper registry so that a resumed install can
 * continue its progress from where it stopped. The first read of Value loads and caches the
 * offset, capped at 100. Setting Value writes both the registry and the cache, and Reset deletes
 * only the registry entry.
 */
#region Usings

using System;
using Dalrotia.Spotlight.Bootstrapper.Engine.Helper;
using DryIocAttributes;

#endregion

namespace Dalrotia.Spotlight.Bootstrapper.Core.Helper
{
    #region Class

    [ExportEx(typeof(IProgressOffset))]
    public class InstallProgressOffset : IProgressOffset
    {
        #region Members

        private const string OffsetKeyName = "InstallProgress";

        private const int DefaultProgress = 0;

        private const int MaxProgress = 100;

        private readonly IBootstrapperRegistry _registry;

        private readonly IRunModeProvider _runModeProvider;

        private readonly IProgramOptions _programOptions;

        private int? _value;

        #endregion

        #region Constructors

        public InstallProgressOffset(
            IBootstrapperRegistry registry,
            IRunModeProvider runModeProvider,
            IProgramOptions programOptions)
        {
            _registry = registry;
            _runModeProvider = runModeProvider;
            _programOptions = programOptions;
        }

        #endregion

        #region Properties

        public int Value
        {
            // Loaded once per instance, so later registry changes, including Reset, are not seen
            // by this instance.
            get { return _value ?? (_value = InitializeOffset()).Value; }
            set
            {
                _registry.Write(OffsetKeyName, value.ToString());
                _value = value;
            }
        }

        #endregion

        #region Methods

        public void Reset() => _registry.Delete(OffsetKeyName);

        private int InitializeOffset()
        {
            // Only a resumed Install run uses the stored value; fresh runs and other actions start
            // at 0.
            if (_programOptions.Action != BootstrapperAction.Install
                || _runModeProvider.RunMode != RunMode.Resume)
            {
                return DefaultProgress;
            }

            // Capped at 100: a stored 150 reads as 100, and a stored 42 reads as 42.
            return Math.Min(_registry.Read(OffsetKeyName, DefaultProgress), MaxProgress);
        }

        #endregion
    }

    #endregion
}
