/*
 * Pairs events with recordings by comparing their time spans, reading start, stop and priority
 * through caller-supplied functions. Connect wraps the inputs in interval objects, marks them all
 * as unconnected and then runs a fixed series of passes, from strict mutual matches to looser
 * fallbacks and finally to filling uncovered gaps. Every pass records pairs through AddConnection,
 * which removes both sides from the unconnected lists, so later passes see only what earlier ones
 * left. The pairs, and whatever stayed unconnected, are then mapped back to the caller's own
 * objects.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Telvonex.Core.Logging;
using CA.Core.Time;

namespace CA.Core.Common
{
    /// <summary>
    /// Holds the working lists as instance fields, so one call to Connect must finish before the
    /// next call on the same instance starts.
    /// </summary>
    public class EventRecordingConnector<TEvent, TRecording>
    {
        /// <summary>
        /// Applied to the sum of both coverage directions in the mutual-match pass, so the
        /// threshold there is 1.4.
        /// </summary>
        private const double MinimumPercentageCoverage = 0.7;
        private readonly Func<TEvent, DateTime> getEventStartTime;
        private readonly Func<TEvent, DateTime> getEventStopTime;
        private readonly Func<TRecording, DateTime> getRecordingStartTime;
        private readonly Func<TRecording, DateTime> getRecordingStopTime;
        private readonly Func<TRecording, int> getRecordingPriority;
        /// <summary>
        /// Gaps in coverage no longer than this are ignored by the gap-filling passes, so small
        /// slips between boundaries do not create extra connections.
        /// </summary>
        private readonly TimeSpan nonOverlapGapTolerance;
        /// <summary>
        /// Unlike the unconnected lists, these full lists are used by the fallback passes, so an
        /// event or recording can still be paired with something that already has a connection.
        /// </summary>
        private IReadOnlyList<EventInterval> allEvents;
        private IReadOnlyList<RecordingInterval> allRecordings;

        private readonly List<EventInterval> eventsWithoutConnections = new List<EventInterval>();
        private readonly List<RecordingInterval> recordingsWithoutConnections = new List<RecordingInterval>();
        /// <summary>
        /// The same event or recording can appear in several entries, because the later passes can
        /// link one item to many partners.
        /// </summary>
        private readonly List<(EventInterval eventInterval, RecordingInterval recordingInterval)> connections =
            new List<(EventInterval eventInterval, RecordingInterval recordingInterval)>();

        public EventRecordingConnector(
            Func<TEvent, DateTime> getEventStartTime, Func<TEvent, DateTime> getEventStopTime,
            Func<TRecording, DateTime> getRecordingStartTime, Func<TRecording, DateTime> getRecordingStopTime,
            Func<TRecording, int> getRecordingPriority, TimeSpan? nonOverlapGapTolerance = null)
        {
            this.getEventStartTime = getEventStartTime;
            this.getEventStopTime = getEventStopTime;
            this.getRecordingStartTime = getRecordingStartTime;
            this.getRecordingStopTime = getRecordingStopTime;
            this.getRecordingPriority = getRecordingPriority;
            // With no tolerance given, only gaps longer than 20 seconds are filled.
            this.nonOverlapGapTolerance = nonOverlapGapTolerance ?? TimeSpan.FromSeconds(20);
        }

        public IReadOnlyList<(TEvent, TRecording)> Connect(
            IReadOnlyList<TEvent> events, IReadOnlyList<TRecording> recordings,
            out IReadOnlyList<TEvent> remainingEvents, out IReadOnlyList<TRecording> remainingRecordings)
        {
            // Results from the previous call are cleared first, because the same lists are reused
            // on every call.
            connections.Clear();
            eventsWithoutConnections.Clear();
            recordingsWithoutConnections.Clear();

            allEvents = events.Convert(e => new EventInterval(e, getEventStartTime(e), getEventStopTime(e)));
            allRecordings = recordings.Convert(r => new RecordingInterval(
                r, getRecordingStartTime(r), getRecordingStopTime(r), getRecordingPriority(r)));

            // Every item starts as unconnected, and each pass shrinks these lists as it pairs
            // items.
            eventsWithoutConnections.AddRange(allEvents);
            recordingsWithoutConnections.AddRange(allRecordings);

            ConnectEventsAndRecordings();

            // Items that no pass managed to pair are given back through the out parameters.
            remainingEvents = eventsWithoutConnections.Convert(e => e.Event);
            remainingRecordings = recordingsWithoutConnections.Convert(r => r.Recording);

            return connections.Convert(connection => (connection.eventInterval.Event, connection.recordingInterval.Recording));
        }

        /// <summary>
        /// Same as the full overload, but the unconnected items are dropped.
        /// </summary>
        public IReadOnlyList<(TEvent, TRecording)> Connect(IReadOnlyList<TEvent> events, IReadOnlyList<TRecording> recordings)
        {
            return Connect(events, recordings, out _, out _);
        }

        /// <summary>
        /// The order matters, because each pass works only on the items still unconnected after the
        /// passes before it.
        /// </summary>
        private void ConnectEventsAndRecordings()
        {
            PairObviousMatches();
            FindBestMatchForRemainingEvents();
            FindBestMatchForRemainingRecordings();
            FillRemainingGapsInEvents();
            FillRemainingGapsInRecordings();
            LogRemainingEventsAndRecordings();
        }

        /// <summary>
        /// Repeats until a round adds nothing; each round removes the newly paired items, which can
        /// make another pair the best mutual choice in the next round.
        /// </summary>
        private void PairObviousMatches()
        {
            int matchCount;

            do
            {
                matchCount = connections.Count;
                var connectionsFromEventPerspective = GetConnectionsFromEventPerspective();
                var connectionsFromRecordingsPerspective = GetConnectionsFromRecordingsPerspective();

                // A pair is kept only when the event's best recording also picks that event as its
                // best, so no event or recording is claimed twice in one round.
                var confirmedConnections = connectionsFromEventPerspective.Intersect(connectionsFromRecordingsPerspective);

                AddConnections(confirmedConnections);
            } while (matchCount != connections.Count);
        }

        /// <summary>
        /// For each unconnected event, chooses the overlapping unconnected recording with the
        /// highest combined coverage.
        /// </summary>
        private IReadOnlyList<(EventInterval eventInterval, RecordingInterval recordingInterval)> GetConnectionsFromEventPerspective()
        {
            var matches = new List<(EventInterval eventInterval, RecordingInterval recordingInterval)>();

            foreach (var ev in eventsWithoutConnections)
            {
                // The overlap test includes intervals that only touch at an endpoint. The combined
                // rate must exceed 1.4: coverages of 0.8 and 0.5 sum to 1.3 and are rejected,
                // while 0.8 and 0.7 sum to 1.5 and pass.
                var bestMatch = recordingsWithoutConnections
                    .Where(rec => rec.StartTime <= ev.EndTime && rec.EndTime >= ev.StartTime)
                    .Select(rec => (eventInterval: ev, recordingInterval: rec, matchRate: ev.GetPercentageCoverage(rec) + rec.GetPercentageCoverage(ev)))
                    .Where(c => c.matchRate > MinimumPercentageCoverage * 2)
                    .OrderByDescending(c => c.matchRate)
                    .Select(c => c.recordingInterval)
                    .FirstOrDefault();

                if (bestMatch != null)
                {
                    matches.Add((ev, bestMatch));
                }
            }

            return matches;
        }

        /// <summary>
        /// The mirror of the event-side search, choosing for each unconnected recording its best
        /// unconnected event under the same threshold.
        /// </summary>
        private IReadOnlyList<(EventInterval eventInterval, RecordingInterval recordingInterval)> GetConnectionsFromRecordingsPerspective()
        {
            var matches = new List<(EventInterval eventInterval, RecordingInterval recordingInterval)>();

            foreach (var rec in recordingsWithoutConnections)
            {
                var bestMatch = eventsWithoutConnections
                    .Where(ev => ev.StartTime <= rec.EndTime && ev.EndTime >= rec.StartTime)
                    .Select(ev => (eventInterval: ev, recordingInterval: rec, matchRate: ev.GetPercentageCoverage(rec) + rec.GetPercentageCoverage(ev)))
                    .Where(c => c.matchRate > MinimumPercentageCoverage * 2)
                    .OrderByDescending(c => c.matchRate)
                    .Select(c => c.eventInterval)
                    .FirstOrDefault();

                if (bestMatch != null)
                {
                    matches.Add((bestMatch, rec));
                }
            }

            return matches;
        }

        /// <summary>
        /// Pairs collected here are added only after the loop, because AddConnection removes items
        /// from the list being enumerated.
        /// </summary>
        private void FindBestMatchForRemainingEvents()
        {
            var newConnections = new List<(EventInterval, RecordingInterval)>();

            foreach (var ev in eventsWithoutConnections)
            {
                var bestMatch = TryBestMatchingRecording(ev);

                if (bestMatch != null)
                {
                    newConnections.Add((ev, bestMatch));
                }
            }

            AddConnections(newConnections);
        }

        /// <summary>
        /// Ranks recordings by how much of the interval they cover; ties go to the lower Priority
        /// value, then to the recording that is more fully covered by the interval.
        /// </summary>
        private RecordingInterval TryBestMatchingRecording(TimeInterval interval)
        {
            var bestMatch = allRecordings
                .Where(rec => interval.GetPercentageCoverage(rec) > 0)
                .OrderByDescending(interval.GetPercentageCoverage)
                .ThenBy(rec => rec.Priority)
                .ThenByDescending(rec => rec.GetPercentageCoverage(interval))
                .FirstOrDefault();

            return bestMatch;
        }

        /// <summary>
        /// A recording with no overlapping event falls back to the nearest event that started at or
        /// before it.
        /// </summary>
        private void FindBestMatchForRemainingRecordings()
        {
            var newConnections = new List<(EventInterval, RecordingInterval)>();

            foreach (var rec in recordingsWithoutConnections)
            {
                var bestMatch = TryGetBestOverlappingEvent(rec) ?? TryGetClosestEvent(rec);

                if (bestMatch != null)
                {
                    newConnections.Add((bestMatch, rec));
                }
            }

            AddConnections(newConnections);
        }

        /// <summary>
        /// Chooses the overlapping event ranked highest by the interval's coverage measure.
        /// </summary>
        private EventInterval TryGetBestOverlappingEvent(TimeInterval interval)
        {
            var eventsToCheck = allEvents.Where(interval.IsOverlapping);

            return eventsToCheck.OrderByDescending(interval.GetPercentageCoverage).FirstOrDefault();
        }

        private EventInterval TryGetClosestEvent(TimeInterval interval)
        {
            var eventsToCheck = allEvents.Where(ev => ev.StartTime <= interval.StartTime);

            // Among events starting no later than the interval, the smallest start difference
            // wins: with events starting at 10:00 and 10:05 and a recording at 10:07, the 10:05
            // event is chosen.
            return eventsToCheck.OrderBy(ev => interval.StartTime - ev.StartTime).FirstOrDefault();
        }

        /// <summary>
        /// For each event that already has connections, looks for stretches that none of its
        /// recordings cover and tries to link one more recording to each stretch.
        /// </summary>
        private void FillRemainingGapsInEvents()
        {
            var eventAndConnectedRecordings =
                from c in connections
                group c by c.eventInterval
                into x
                select (x.Key, x.Select(y => y.recordingInterval).ToArray());

            // ToArray fixes the grouping before AddConnection grows the connection list, which the
            // deferred query reads.
            foreach (var (ev, connectedRecordings) in eventAndConnectedRecordings.ToArray())
            {
                var gaps = ev.GetDifference(connectedRecordings)
                    .Where(t => t.TimeSpan > nonOverlapGapTolerance);

                foreach (var gap in gaps)
                {
                    var bestMatch = TryBestMatchingRecording(gap);
                    // A best match already linked to this event is skipped, so the event does not
                    // get the same pair twice.
                    if (bestMatch != null && !connectedRecordings.Contains(bestMatch))
                    {
                        AddConnection((ev, bestMatch));
                    }
                }
            }
        }

        /// <summary>
        /// The mirror of the event gap filling: uncovered stretches of a connected recording are
        /// matched to the best overlapping event.
        /// </summary>
        private void FillRemainingGapsInRecordings()
        {
            var recordingAndConnectedEvents =
                from c in connections
                group c by c.recordingInterval
                into x
                select (x.Key, x.Select(y => y.eventInterval).ToArray());

            foreach (var (recording, connectedEvents) in recordingAndConnectedEvents.ToArray())
            {
                var gaps = recording.GetDifference(connectedEvents)
                    .Where(t => t.TimeSpan > nonOverlapGapTolerance);

                foreach (var gap in gaps)
                {
                    var bestMatch = TryGetBestOverlappingEvent(gap);
                    if (bestMatch != null && !connectedEvents.Contains(bestMatch))
                    {
                        AddConnection((bestMatch, recording));
                    }
                }
            }
        }

        /// <summary>
        /// Applies AddConnection to each pair in turn.
        /// </summary>
        private void AddConnections(IEnumerable<(EventInterval, RecordingInterval)> newConnections)
        {
            newConnections.ForEach(AddConnection);
        }

        private void AddConnection((EventInterval eventInterval, RecordingInterval recordingInterval) newConnection)
        {
            connections.Add(newConnection);
            // Removal depends on the Equals overrides below; removing an item that is already
            // connected does nothing.
            eventsWithoutConnections.Remove(newConnection.eventInterval);
            recordingsWithoutConnections.Remove(newConnection.recordingInterval);
        }

        /// <summary>
        /// Only reports leftovers; they are still returned to the caller by Connect.
        /// </summary>
        private void LogRemainingEventsAndRecordings()
        {
            if (!eventsWithoutConnections.IsEmpty())
            {
                Log.Info($"Unable to find matches for events: {string.Join(", ", eventsWithoutConnections)}");
            }

            if (!recordingsWithoutConnections.IsEmpty())
            {
                Log.Info($"Unable to find matches for recordings: {string.Join(", ", recordingsWithoutConnections)}");
            }
        }

        /// <summary>
        /// Equality combines the base interval equality with the wrapped event, which Remove,
        /// Intersect, grouping and Contains all depend on.
        /// </summary>
        private class EventInterval : TimeInterval
        {
            public EventInterval(TEvent ev, DateTime startTime, DateTime stopTime)
                : base(startTime, stopTime)
            {
                Event = ev;
            }

            public TEvent Event { get; }

            public override int GetHashCode()
            {
                return HashCode.Combine(base.GetHashCode(), Event);
            }

            public override bool Equals(object obj)
            {
                return obj is EventInterval interval && base.Equals(obj) && Event.Equals(interval.Event);
            }

            public override string ToString()
            {
                return $@"{Event}: {StartTime} - {EndTime}";
            }
        }

        /// <summary>
        /// Wraps a recording with its time span and the priority used to break ties in
        /// TryBestMatchingRecording.
        /// </summary>
        private class RecordingInterval : TimeInterval
        {
            public RecordingInterval(TRecording rec, DateTime startTime, DateTime stopTime, int priority)
                : base(startTime, stopTime)
            {
                Recording = rec;
                Priority = priority;
            }

            public TRecording Recording { get; }
            public int Priority { get; }

            public override int GetHashCode()
            {
                return HashCode.Combine(base.GetHashCode(), Recording, Priority);
            }

            /// <summary>
            /// Priority is part of equality as well, so two wrappers of the same recording with
            /// different priorities are treated as different intervals.
            /// </summary>
            public override bool Equals(object obj)
            {
                return obj is RecordingInterval interval && base.Equals(obj)
                    && Recording.Equals(interval.Recording) && Priority == interval.Priority;
            }

            /// <summary>
            /// This text is what the leftover log messages show for each recording.
            /// </summary>
            public override string ToString()
            {
                return $@"{Recording}: {StartTime} - {EndTime}";
            }
        }
    }
}
