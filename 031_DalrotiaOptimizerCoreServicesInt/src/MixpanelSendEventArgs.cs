/*
 * Builds an analytics event as a name plus two parallel lists of keys and values. The constructors
 * fill the lists from a string pair, a typed pair or a dictionary. GetParameters rebuilds the
 * dictionary from the two lists.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Dalrotia.Optimizer.Core.Services.Interface
{
    [Serializable]
    public class MixpanelSendEventArgs : DefaultArgs
    {
        public MixpanelEventName Name { get; set; }
        public List<MixpanelEventKey> Keys { get; set; }
        public List<string> Values { get; set; }

        public MixpanelSendEventArgs()
        {
        }

        /// <summary>
        /// The string overload maps the name and the key onto the enums through the helpers below,
        /// so text that does not match becomes General or None.
        /// </summary>
        public MixpanelSendEventArgs(string name, string key, string value)
        {
            Name = ToMixpanelEventName(name);
            Keys = new List<MixpanelEventKey> { ToMixpanelEventKey(key) };
            Values = new List<string> { value };
        }

        public MixpanelSendEventArgs(MixpanelEventName name, MixpanelEventKey key, string value)
        {
            Name = name;
            Keys = new List<MixpanelEventKey> { key };
            Values = new List<string> { value };
        }

        /// <summary>
        /// Enumeration order pairs Keys[i] with Values[i]. A null dictionary makes Select throw
        /// ArgumentNullException.
        /// </summary>
        public MixpanelSendEventArgs(MixpanelEventName name, Dictionary<MixpanelEventKey, string> parameters)
        {
            Name = name;
            Keys = parameters.Select((item) => item.Key).ToList();
            Values = parameters.Select((item) => item.Value).ToList();
        }

        /// <summary>
        /// If either list is null or their counts differ, this returns an empty dictionary. For
        /// example, two keys with one value give no entries.
        /// </summary>
        public Dictionary<MixpanelEventKey, string> GetParameters()
        {
            var parameters = new Dictionary<MixpanelEventKey, string>();

            if (Keys != null && Values != null && Keys.Count == Values.Count)
            {
                for (int i = 0; i < Keys.Count; i++)
                {
                    // Dictionary.Add throws ArgumentException when a key appears twice in Keys.
                    parameters.Add(Keys[i], Values[i]);
                }
            }

            return parameters;
        }

        /// <summary>
        /// Matches the text against each enum member name with case-sensitive ordinal equality. A
        /// null, misspelled or differently cased name returns General.
        /// </summary>
        private MixpanelEventName ToMixpanelEventName(string value)
        {
            foreach (var name in Enum.GetValues(typeof(MixpanelEventName)))
            {
                if (name.ToString().Equals(value))
                {
                    return (MixpanelEventName)name;
                }
            }
            return MixpanelEventName.General;
        }

        /// <summary>
        /// Uses the same lookup as the name helper, but a failed match returns None.
        /// </summary>
        private MixpanelEventKey ToMixpanelEventKey(string value)
        {
            foreach (var key in Enum.GetValues(typeof(MixpanelEventKey)))
            {
                if (key.ToString().Equals(value))
                {
                    return (MixpanelEventKey)key;
                }
            }
            return MixpanelEventKey.None;
        }
    }
}
