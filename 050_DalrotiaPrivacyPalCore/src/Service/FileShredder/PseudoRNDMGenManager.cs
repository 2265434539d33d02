/*
 * Holds one shared registry of pseudo-random generators keyed by their guid, reached through the
 * lazily created Instance, along with the guid of the selected generator. Registering a generator
 * evicts any registered generator of the same concrete type and can also make the new one
 * selected. Guid lookups return null for unknown keys, and GetSelectedRNDMGen resolves the
 * selection through that lookup. Dictionary reads and writes lock on the dictionary itself.
 */
using System;
using System.Collections.Generic;

namespace Dalrotia.PrivacyPal.Core.Service.FileShredder
{
    public class PseudoRNDMGenManager
    {
        static PseudoRNDMGenManager instance;

        protected Dictionary<Guid, PseudoRNDMGen> pseudoRNDMValues;
        public Guid SelectedPsRNDMGenGuid { get; private set; }

        /// <summary>
        /// Returns null if the selected guid is no longer registered. For example, selecting
        /// generator A and then registering another of A's type with toUse false removes A but
        /// leaves A's guid selected.
        /// </summary>
        public PseudoRNDMGen GetSelectedRNDMGen()
        {
            return Instance.GetPseudoRNDMInstanceViaGuid(Instance.SelectedPsRNDMGenGuid);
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
            pseudoRNDMValues = new Dictionary<Guid, PseudoRNDMGen>();
        }

        public PseudoRNDMGen GetPseudoRNDMInstanceViaGuid(Guid guid)
        {
            lock (Instance.pseudoRNDMValues)
            {
                if (!Instance.pseudoRNDMValues.ContainsKey(guid))
                {
                    return null;
                }
                return Instance.pseudoRNDMValues[guid];
            }
        }

        /// <summary>
        /// Returns the manager's own dictionary rather than a copy, so callers see later
        /// registrations.
        /// </summary>
        public Dictionary<Guid, PseudoRNDMGen> Items
        {
            get
            {
                lock (Instance.pseudoRNDMValues)
                {
                    return Instance.pseudoRNDMValues;
                }
            }
        }

        public void RegisterPseudoRNDMGenerators(PseudoRNDMGen prndmg ,bool toUse)
        {
            if (prndmg != null)
            {
                lock (Instance.pseudoRNDMValues)
                {
                    List<Guid> toRemove = new List<Guid>();
                    // Matching is on exact runtime type, so a subclass of the new generator's type
                    // stays registered.
                    foreach (KeyValuePair<Guid, PseudoRNDMGen> kvp in Instance.pseudoRNDMValues)
                    {
                        if (kvp.Value.GetType() == prndmg.GetType())
                        {
                            toRemove.Add(kvp.Key);
                        }
                    }
                    foreach (Guid g in toRemove)
                    {
                        Instance.pseudoRNDMValues.Remove(g);
                    }
                    // Add throws if a generator of a different type already holds this guid.
                    Instance.pseudoRNDMValues.Add(prndmg.PseudoRNDMGenGuid, prndmg);
                }
                if (toUse)
                {
                    SelectedPsRNDMGenGuid = prndmg.PseudoRNDMGenGuid;
                }
            }
        }


    }
}
