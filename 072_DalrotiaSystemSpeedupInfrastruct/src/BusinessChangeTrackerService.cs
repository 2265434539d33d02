/*
 * Tracks the pending state of business entities and mirrors it onto the data layer's state for
 * each wrapped record. Assigning an entity's State reaches Track, where BusinessTrackTable decides
 * the track's new state and the service then forwards it to DataService. Value edits reach
 * TrackDataValue, which turns an Unchanged entity into Modified by assigning its State again. The
 * table holds at most one track per entity, and only for Added, Deleted or Modified. AllSaved
 * copies the data layer's states back onto the entities and empties the table, while RevertChanges
 * restores each record's original state.
 */
#region Using Directives

using Dalrotia.SystemSpeedup.Infrastructure.Common;
using Dalrotia.SystemSpeedup.Infrastructure.Domain.Data;
using Microsoft.Practices.Unity;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;

#endregion

namespace Dalrotia.SystemSpeedup.Infrastructure.Domain.Business
{
    public abstract class BusinessChangeTrackerService : IBusinessChangeTrackerService
    {
        #region IBusinessChangeTrackerService-Implementierung

        [Dependency]
        public IDataService DataService { get; set; }

        /// <summary>
        /// Starts as an empty table held in m_tracks, so the service works without injection; an
        /// injected table replaces it.
        /// </summary>
        [OptionalDependency]
        public BusinessTrackTable Tracks
        {
            get { return m_tracks; }
            set { m_tracks = value; }
        }

        void IBusinessChangeTrackerService.Track(IBusinessEntity bo, EntityState state)
        {
            // The table returns null for Detached and Unchanged, so those assignments are never
            // forwarded to the data layer from here.
            BusinessStateTrack track = Tracks.Track(bo, state);
            if (track == null)
                return;

            // Worked case: a new entity set to Added gets a track with OriginalState Detached and
            // State Added, so SetState(Added) runs. Setting it to Deleted next makes the table
            // turn the track Detached and drop it, so the record is detached and the entity's
            // State becomes Detached.
            if (track.OriginalState == EntityState.Detached)
            {
                switch (track.State)
                {
                    case EntityState.Detached:
                    case EntityState.Deleted:
                        DataService.SetState(bo[Business.Poco], EntityState.Detached);
                        // This assignment re-enters Track with Detached, for which the table
                        // returns null, so the recursion ends there.
                        bo[Business.State] = EntityState.Detached;
                        break;

                    case EntityState.Added:
                        DataService.SetState(bo[Business.Poco], EntityState.Added);
                        break;
                }
            }
            else
            {
                // For an entity that started Unchanged the table ignores Added and Detached, so
                // neither is forwarded.
                switch (track.State)
                {
                    case EntityState.Detached:
                    case EntityState.Added:
                        break;
                    case EntityState.Deleted:
                    case EntityState.Modified:
                        DataService.SetState(bo[Business.Poco], track.State);
                        break;

                    case EntityState.Unchanged:
                        DataService.SetState(bo[Business.Poco], track.State);
                        break;
                }
            }
        }

        void IBusinessChangeTrackerService.TrackDataValue(IBusinessEntity bo, String propertyName, Object newValue, Object oldValue)
        {
            // Only the first edit of an unchanged, untracked entity counts: it assigns State
            // Modified, which opens a track through Track. Later edits find the track and do
            // nothing.
            if (Tracks[bo] == null && Object.Equals(bo[Business.State], EntityState.Unchanged))
                bo[Business.State] = EntityState.Modified;
        }

        void IBusinessChangeTrackerService.AllSaved()
        {
            // Each State assignment runs through the entity's indexer; for Unchanged or Detached
            // the table returns before touching its dictionary.
            foreach (BusinessStateTrack track in Tracks.Tracks)
                track.Bo[Business.State] = DataService.GetState(track.Bo[Business.Poco]);

            // After clearing, HasChanges reports false until the next tracked change.
            Tracks.Clear();
        }

        Boolean IBusinessChangeTrackerService.HasChanges()
        {
            return m_tracks.Tracks.Any();
        }

        void IBusinessChangeTrackerService.RevertChanges()
        {
            // ToArray takes a snapshot because Remove changes the dictionary being walked.
            foreach (BusinessStateTrack track in Tracks.Tracks.ToArray())
            {
                EntityState state = DataService.GetState(track.Bo[Business.Poco]);
                // Sets the record back to the track's origin: Detached for an entity first tracked
                // as Added, Unchanged otherwise.
                DataService.SetState(track.Bo[Business.Poco], track.OriginalState);
                // The track is removed before State is reassigned below, so that assignment finds
                // no entry for the entity.
                Tracks.Remove(track);
                track.Bo[Business.State] = DataService.GetState(track.Bo[Business.Poco]);
                // Reloads the table from the record's properties and raises one notification for
                // all properties.
                track.Bo.UpdateFromPoco();
            }
        }

        #endregion

        #region Member

        private BusinessTrackTable m_tracks = new BusinessTrackTable();

        #endregion
    }

    public sealed class BusinessStateTrack
    {
        public BusinessStateTrack(IBusinessEntity bo, EntityState state)
        {
            Bo = bo;
            State = state;
            // Derived once: a track opened by Added started as Detached, and one opened by Deleted
            // or Modified started as Unchanged.
            OriginalState = state == EntityState.Added ? EntityState.Detached : EntityState.Unchanged;
        }

        public IBusinessEntity Bo { get; set; }

        public EntityState State { get; private set; }

        public void ChangeState(EntityState newState)
        {
            // Assigning the current state records nothing; any other state first appends the
            // previous one to m_history.
            if (newState == State)
                return;
        
            switch (newState)
            {
                case EntityState.Deleted:
                    changeState(newState);

                    break;

                case EntityState.Unchanged:
                    m_history.Add(State);
                    State = EntityState.Unchanged;

                    break;

                case EntityState.Added:
                    changeState(newState);

                    break;

                case EntityState.Modified:
                    changeState(newState);

                    break;

                case EntityState.Detached:
                    changeState(newState);

                    break;
            }
        }

        private void changeState(EntityState newState)
        {
            m_history.Add(State);
            State = newState;
        }

        private List<EntityState> m_history = new List<EntityState>();

        public EntityState OriginalState { get; set; }
    }

    public class BusinessTrackTable
    {
        public BusinessStateTrack this[IBusinessEntity key]
        {
            get
            {
                // Returns null for an entity without a track instead of throwing.
                if (m_tracks.ContainsKey(key))
                    return m_tracks[key];

                return null;
            }
        }

        /// <summary>
        /// A live view of the dictionary's values, not a copy.
        /// </summary>
        public IEnumerable<BusinessStateTrack> Tracks { get { return m_tracks.Values; } }

        public void Clear()
        {
            m_tracks.Clear();
        }

        public BusinessStateTrack Track(IBusinessEntity bo, EntityState state)
        {
            BusinessStateTrack track = null;

            // Detached and Unchanged never open or update a track.
            switch (state)
            {
                case EntityState.Detached:
                case EntityState.Unchanged:
                    return null;
            }


            // A first sighting creates the track with the given state, so the comparison below is
            // false and the track is returned as created.
            if (!m_tracks.ContainsKey(bo))
            {
                track = new BusinessStateTrack(bo, state);
                m_tracks.Add(bo, track);
            }
            else
                track = m_tracks[bo];


            // Worked case for a loaded entity: Modified, then Deleted, moves the track to Deleted
            // with Modified in its history; a later Added is ignored.
            if (track.State != state)
            {
                if (track.OriginalState == EntityState.Detached)
                {
                    switch (state)
                    {
                        case EntityState.Detached:
                        case EntityState.Deleted:
                            track.ChangeState(EntityState.Detached);
                            m_tracks.Remove(bo);
                            break;

                        case EntityState.Added:
                            track.ChangeState(state);
                            break;

                        case EntityState.Modified:
                        case EntityState.Unchanged:
                            break;
                    }
                }
                else
                {
                    switch (state)
                    {
                        case EntityState.Detached:
                        case EntityState.Added:
                            break;

                        case EntityState.Deleted:
                        case EntityState.Modified:
                            track.ChangeState(state);
                            break;

                        case EntityState.Unchanged:
                            m_tracks.Remove(bo);
                            break;
                    }
                }
            }

            // The track is returned even when it was just removed, so the caller can still read
            // its final state.
            return track;
        }

        public void Remove(BusinessStateTrack track)
        {
            m_tracks.Remove(track.Bo);
        }

        private Dictionary<IBusinessEntity, BusinessStateTrack> m_tracks = new Dictionary<IBusinessEntity, BusinessStateTrack>();
    }
}
