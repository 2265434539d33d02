/*
 * Keeps a process-wide registry of random generators, keyed by their Guid, and tracks which one is
 * selected. Registering a generator first removes any entry of the same concrete type, so the
 * registry holds at most one generator per type. The new generator can then be marked as selected.
 * GetSelectedRNDMGen looks up the selected Guid in the registry and returns null when that Guid is
 * not registered, for example before any generator has been registered with toUse set to true.
 * Every access goes through the dictionary of the single shared instance and locks it.
 */
using System;
using System.Collections.Generic;
using Dalrotia.SystemSpeedup.Core.Common.Library.FileShredder.Model.PseudoRandomGenerators;

namespace Dalrotia.SystemSpeedup.Core.Common.Library.FileShredder.Model
{
    public class PseudoRNDMGenManager
    {

        #region Singleton

        /// <summary>
        /// Created lazily by Instance the first time it is accessed.
        /// </summary>
        private static PseudoRNDMGenManager instance;

        protected Dictionary<Guid, PseudoRNDMGen> pseudoRNDMValues;

        public Guid SelectedPsRNDMGenGuid { get; private set; }

        public PseudoRNDMGen GetSelectedRNDMGen()
        {
            return this.GetPseudoRNDMInstanceViaGuid(this.SelectedPsRNDMGenGuid);
        }

        public static PseudoRNDMGenManager Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new PseudoRNDMGenManager();
                }
                return instance;
            }
        }

        private PseudoRNDMGenManager()
        {
            this.pseudoRNDMValues = new Dictionary<Guid, PseudoRNDMGen>();
        }
        /// <summary>
        /// Retrieve a Pseudo RNDM Gen via the given guid if such a one was created before.
        /// </summary>
        /// <param name="guid">Guid of the pseudo RNDM generator</param>
        public PseudoRNDMGen GetPseudoRNDMInstanceViaGuid(Guid guid)
        {
            lock (PseudoRNDMGenManager.Instance.pseudoRNDMValues)
            {
                return PseudoRNDMGenManager.Instance.pseudoRNDMValues.ContainsKey(guid) == false ? null : PseudoRNDMGenManager.Instance.pseudoRNDMValues[guid];
            }
        }

        public Dictionary<Guid, PseudoRNDMGen> Items
        {
            get
            {
                lock (PseudoRNDMGenManager.Instance.pseudoRNDMValues)
                {
                    return PseudoRNDMGenManager.Instance.pseudoRNDMValues;
                }
            }
        }
        #endregion

        public void RegisterPseudoRNDMGenerators(PseudoRNDMGen prndmg, bool toUse)
        {
            if (prndmg != null)
            {
                lock (PseudoRNDMGenManager.Instance.pseudoRNDMValues)
                {
                    List<Guid> keyListToRemove = new List<Guid>();
                    foreach (var item in PseudoRNDMGenManager.Instance.pseudoRNDMValues)
                    {
                        // Matching uses the exact runtime type, so a subclass instance does not
                        // replace an entry of its base type.
                        if (item.Value.GetType() == prndmg.GetType())
                        {
                            keyListToRemove.Add(item.Key);
                        }
                    }

                    foreach (var guid in keyListToRemove)
                    {
                        PseudoRNDMGenManager.Instance.pseudoRNDMValues.Remove(guid);
                    }

                    // Because the removals run first, re-registering the same instance does not
                    // hit a duplicate key, but a generator of another type with an equal Guid
                    // would make Add throw.
                    PseudoRNDMGenManager.Instance.pseudoRNDMValues.Add(prndmg.PseudoRNDMGenGuid, prndmg);
                }
                if (toUse == true)
                {
                    // When toUse is false, the earlier Guid stays selected, and it may now refer
                    // to a generator that was just removed.
                    this.SelectedPsRNDMGenGuid = prndmg.PseudoRNDMGenGuid;
                }
            }
        }

    }
}
