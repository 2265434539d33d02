/*
 * Holds an immutable experiment id and group pair. IsValid demands that both are non-empty. Equals
 * compares both parts ordinally while ignoring case, so ids Abc and abc are equal.
 */
#region Usings

using System;

#endregion

namespace Dalrotia.Spotlight.Bootstrapper.Core.Helper
{
    #region Class

    public class ExperimentInfo
    {
        #region Constructors

        public ExperimentInfo(string id, string group)
        {
            Id = id;
            Group = group;
        }

        #endregion

        #region Properties

        public string Id { get; }

        public string Group { get; }

        public bool IsValid => !string.IsNullOrEmpty(Id) && !string.IsNullOrEmpty(Group);

        #endregion

        #region Methods

        /// <summary>
        /// A null id or group on either side makes the result false, so two pairs with null parts
        /// are never equal.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj is ExperimentInfo experimentId)
            {
                return (experimentId.Id?.Equals(Id, StringComparison.OrdinalIgnoreCase) ?? false) &&
                       (experimentId.Group?.Equals(Group, StringComparison.OrdinalIgnoreCase) ?? false);
            }

            return false;
        }

        public override int GetHashCode()
        {
            return Id.GetHashCode() ^ Group.GetHashCode();
        }

        #endregion
    }

    #endregion
}
