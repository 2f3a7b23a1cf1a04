// Stand-in for Spine's AnimationState, AnimationStateData and TrackEntry (not the Spine runtime): keeps tracks of named
// animations, advances their time and raises start, end, complete and the animations' events. Nothing is posed.
using System;
using System.Collections.Generic;

namespace Spine
{
    public class AnimationStateData
    {
        public SkeletonData SkeletonData { get; private set; }

        public AnimationStateData(SkeletonData skeletonData)
        {
            // A null SkeletonData is swapped for an empty one here, whereas Spine's
            // AnimationStateData throws an ArgumentException for null.
            SkeletonData = skeletonData ?? new SkeletonData();
        }
    }

    public class TrackEntry
    {
        internal float lastTime = -1f;   // track time already applied; -1 until the first update
        internal bool disposed;

        public Animation Animation { get; internal set; }
        public int trackIndex;
        public int TrackIndex { get { return trackIndex; } }
        public bool Loop { get; set; }
        public float Delay { get; set; }
        public float TrackTime { get; set; }
        public float TimeScale { get; set; } = 1f;
        public TrackEntry Next { get; internal set; }

        internal float AnimationEnd { get { return Animation != null ? Animation.Duration : 0f; } }

        public override string ToString() { return Animation == null ? "<none>" : Animation.Name; }
    }

    public class AnimationState
    {
        public delegate void TrackEntryDelegate(TrackEntry trackEntry);
        public delegate void TrackEntryEventDelegate(TrackEntry trackEntry, Event e);

        internal const int KStart = 0, KEnd = 1, KDispose = 2, KComplete = 3, KEvent = 4;

        /// <summary>
        /// Unlike Spine's AnimationState, this stub has no Interrupt or Dispose events. A queued
        /// dispose only marks the entry as disposed, and any events still queued for that entry are
        /// then skipped.
        /// </summary>
        public event TrackEntryDelegate Start, End, Complete;
        public event TrackEntryEventDelegate Event;

        struct Queued { public int Kind; public TrackEntry Entry; public Spine.Event Evt; }
        readonly List<Queued> queue = new List<Queued>();
        bool draining;
        readonly ExposedList<TrackEntry> tracks = new ExposedList<TrackEntry>();

        public AnimationStateData Data { get; private set; }
        public float TimeScale { get; set; } = 1f;
        public ExposedList<TrackEntry> Tracks { get { return tracks; } }

        public AnimationState(AnimationStateData data)
        {
            // A null data is swapped for an empty AnimationStateData here, whereas Spine's
            // AnimationState throws an ArgumentNullException for null.
            Data = data ?? new AnimationStateData(null);
        }

        public TrackEntry GetCurrent(int trackIndex)
        {
            return trackIndex < tracks.Count ? tracks.Items[trackIndex] : null;
        }

        public TrackEntry SetAnimation(int trackIndex, string animationName, bool loop)
        {
            return SetAnimation(trackIndex, Data.SkeletonData.FindAnimationOrDefault(animationName), loop);
        }

        // Replaces the track's current entry (which ends) and drops its queue.
        public TrackEntry SetAnimation(int trackIndex, Animation animation, bool loop)
        {
            if (animation == null) throw new ArgumentNullException("animation");
            TrackEntry current = ExpandToIndex(trackIndex);
            if (current != null) EndEntry(current);
            TrackEntry entry = NewEntry(trackIndex, animation, loop);
            tracks.Items[trackIndex] = entry;
            Enqueue(KStart, entry, null);
            Drain();
            return entry;
        }

        public TrackEntry AddAnimation(int trackIndex, string animationName, bool loop, float delay)
        {
            return AddAnimation(trackIndex, Data.SkeletonData.FindAnimationOrDefault(animationName), loop, delay);
        }

        // Queues the animation after the track's last entry. A delay <= 0 counts from the end of the last entry
        // (the end of its current loop when it loops); a positive delay counts from the last entry's start.
        public TrackEntry AddAnimation(int trackIndex, Animation animation, bool loop, float delay)
        {
            if (animation == null) throw new ArgumentNullException("animation");
            TrackEntry last = ExpandToIndex(trackIndex);
            if (last != null) while (last.Next != null) last = last.Next;
            TrackEntry entry = NewEntry(trackIndex, animation, loop);
            if (last == null)
            {
                tracks.Items[trackIndex] = entry;
                Enqueue(KStart, entry, null);
                Drain();
                entry.Delay = delay;
                return entry;
            }
            last.Next = entry;
            if (delay <= 0f)
            {
                float d = last.AnimationEnd;
                if (d > 0f)
                    delay += last.Loop ? d * (1 + (int)(last.TrackTime / d)) : Math.Max(d, last.TrackTime);
                else
                    delay += last.TrackTime;
            }
            entry.Delay = delay;
            return entry;
        }

        public void ClearTrack(int trackIndex)
        {
            TrackEntry current = GetCurrent(trackIndex);
            if (current == null) return;
            tracks.Items[trackIndex] = null;
            EndEntry(current);
            Drain();
        }

        public void ClearTracks()
        {
            bool wasDraining = draining;
            draining = true;
            for (int i = 0; i < tracks.Count; i++) ClearTrack(i);
            tracks.Clear();
            draining = wasDraining;
            Drain();
        }

        // Advances every track by delta seconds (scaled by TimeScale and each entry's TimeScale) and raises the events.
        public void Update(float delta)
        {
            delta *= TimeScale;
            for (int i = 0; i < tracks.Count; i++)
            {
                TrackEntry current = tracks.Items[i];
                if (current == null) continue;
                float from = current.lastTime;
                current.TrackTime += delta * current.TimeScale;
                // A queued entry starts once its delay has passed; the time left over carries into it.
                for (int guard = 0; ; guard++)
                {
                    TrackEntry next = current.Next;
                    bool change = next != null && current.TrackTime >= next.Delay && guard < 1000;
                    Advance(current, from, change ? next.Delay : current.TrackTime, change);
                    if (!change) break;
                    float leftover = current.TrackTime - next.Delay;
                    current.Next = null;
                    tracks.Items[i] = next;
                    EndEntry(current);
                    Enqueue(KStart, next, null);
                    next.TrackTime = leftover;
                    from = -1f;
                    current = next;
                }
            }
            // Animation events and completes are raised here, during Update. Spine's
            // AnimationState queues those from Apply, and only start and end come out of Update.
            Drain();
        }

        // Nothing is posed; kept for callers that apply the state to a skeleton.
        public bool Apply(Skeleton skeleton) { return true; }

        TrackEntry NewEntry(int trackIndex, Animation animation, bool loop)
        {
            return new TrackEntry { trackIndex = trackIndex, Animation = animation, Loop = loop };
        }

        TrackEntry ExpandToIndex(int index)
        {
            if (index < 0) throw new ArgumentOutOfRangeException("index");
            if (index >= tracks.Count) tracks.Resize(index + 1);
            return tracks.Items[index];
        }

        void EndEntry(TrackEntry entry)
        {
            for (TrackEntry n = entry.Next; n != null; n = n.Next) Enqueue(KDispose, n, null);
            entry.Next = null;
            Enqueue(KEnd, entry, null);
            Enqueue(KDispose, entry, null);
        }

        // Queues the entry's events with times in (from, to] (from < 0 means the first update, so events at 0 fire),
        // and a complete each time a loop ends (once for a non-looping entry). When the entry stops at `to`, a loop that
        // starts exactly there is not entered.
        void Advance(TrackEntry entry, float from, float to, bool stops)
        {
            bool first = from < 0f;
            entry.lastTime = to;
            float d = entry.AnimationEnd;
            if (d <= 0f)
            {
                if (first) QueueEvents(entry, 0f, true, 0f);
                if (first || entry.Loop) Enqueue(KComplete, entry, null);
                return;
            }
            if (!first && to <= from) return;
            if (!entry.Loop)
            {
                float start = first ? 0f : from;
                if (start <= d) QueueEvents(entry, start, first, Math.Min(to, d));
                if ((first || from < d) && to >= d) Enqueue(KComplete, entry, null);
                return;
            }
            float s = first ? 0f : from;
            long k0 = (long)Math.Floor(s / d), k1 = (long)Math.Floor(to / d);
            if (k1 - k0 > 1000) k0 = k1 - 1000;
            // A large step raises one complete for each loop boundary it passes, capped at 1000.
            // Spine's AnimationState raises at most one complete per apply.
            for (long k = k0; k <= k1; k++)
            {
                float lo = k == k0 ? s - k * d : 0f;
                float hi = k == k1 ? to - k * d : d;
                if (stops && k == k1 && k > k0 && hi <= 0f) break;
                QueueEvents(entry, lo, k != k0 || first, hi);
                if (k < k1) Enqueue(KComplete, entry, null);
            }
        }

        void QueueEvents(TrackEntry entry, float lo, bool loInclusive, float hi)
        {
            IList<Spine.Event> evs = entry.Animation.Events;
            for (int i = 0; i < evs.Count; i++)
            {
                float t = evs[i].Time;
                if ((loInclusive ? t >= lo : t > lo) && t <= hi) Enqueue(KEvent, entry, evs[i]);
            }
        }

        void Enqueue(int kind, TrackEntry entry, Spine.Event e)
        {
            queue.Add(new Queued { Kind = kind, Entry = entry, Evt = e });
        }

        // Raises queued events in order; events queued by handlers are raised by the same loop.
        void Drain()
        {
            if (draining) return;
            draining = true;
            try
            {
                for (int i = 0; i < queue.Count; i++)
                {
                    Queued q = queue[i];
                    if (q.Entry.disposed) continue;
                    if (q.Kind == KDispose) q.Entry.disposed = true;
                    switch (q.Kind)
                    {
                        case KStart: Start?.Invoke(q.Entry); break;
                        case KEnd: End?.Invoke(q.Entry); break;
                        case KComplete: Complete?.Invoke(q.Entry); break;
                        case KEvent: Event?.Invoke(q.Entry, q.Evt); break;
                    }
                }
            }
            finally
            {
                queue.Clear();
                draining = false;
            }
        }

        public override string ToString()
        {
            var names = new List<string>();
            for (int i = 0; i < tracks.Count; i++) if (tracks.Items[i] != null) names.Add(tracks.Items[i].ToString());
            return names.Count == 0 ? "<none>" : string.Join(", ", names);
        }
    }
}
