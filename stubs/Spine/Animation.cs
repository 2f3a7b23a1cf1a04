// Stand-in for Spine's Animation, Event and EventData (not the Spine runtime): an animation is a named entry with a duration and timed events.
using System.Collections.Generic;

namespace Spine
{
    public class Animation
    {
        internal SkeletonData data;
        readonly List<Event> events = new List<Event>();

        public string Name { get; private set; }
        public float Duration { get; set; }
        // The animation's events, sorted by time.
        public IList<Event> Events { get { return events; } }

        public Animation(string name, float duration)
        {
            Name = name;
            Duration = duration;
        }

        // Declares an event at the given time; events sharing a name share one EventData when the animation belongs to a SkeletonData.
        public Animation AddEvent(float time, string eventName)
        {
            EventData ed = data != null ? data.FindEvent(eventName) ?? data.AddEvent(eventName) : new EventData(eventName);
            return AddEvent(time, ed);
        }

        public Animation AddEvent(float time, EventData eventData)
        {
            var e = new Event(time, eventData)
            {
                Int = eventData.Int, Float = eventData.Float, String = eventData.String
            };
            int i = events.Count;
            while (i > 0 && events[i - 1].Time > time) i--;
            events.Insert(i, e);
            return this;
        }

        public override string ToString() { return Name; }
    }

    public class EventData
    {
        public string Name { get; private set; }
        public int Int { get; set; }
        public float Float { get; set; }
        public string String { get; set; }

        public EventData(string name) { Name = name; }

        public override string ToString() { return Name; }
    }

    public class Event
    {
        public EventData Data { get; private set; }
        public float Time { get; private set; }
        public int Int { get; set; }
        public float Float { get; set; }
        public string String { get; set; }

        public Event(float time, EventData data)
        {
            Time = time;
            Data = data;
        }

        public override string ToString() { return Data != null ? Data.Name : "<none>"; }
    }
}
