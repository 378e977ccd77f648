// Stand-in for Segment's Analytics.NET client: the static Analytics.Client and its Track calls.
// Nothing is sent over the network; each tracked event is recorded in Client.Sent and written to the trace log.
using System.Collections.Generic;
using System.Diagnostics;
using Segment.Model;

namespace Segment
{
    public static class Analytics
    {
        public static Client Client { get; } = new Client();
    }

    public class Client
    {
        private readonly object _lock = new object();
        private readonly List<TrackedEvent> _sent = new List<TrackedEvent>();

        /// <summary>
        /// The events tracked so far, oldest first.
        /// </summary>
        public IReadOnlyList<TrackedEvent> Sent
        {
            get
            {
                lock (_lock)
                {
                    return _sent.ToArray();
                }
            }
        }

        public void Track(string userId, string eventName, IDictionary<string, object> properties)
        {
            Track(userId, eventName, properties, null);
        }

        public void Track(string userId, string eventName, IDictionary<string, object> properties, Options options)
        {
            lock (_lock)
            {
                _sent.Add(new TrackedEvent(userId, eventName, properties, options));
            }

            Trace.WriteLine("Segment track: " + eventName + " user=" + userId + " properties=" +
                            (properties == null ? "" : string.Join(", ", properties)));
        }
    }

    public class TrackedEvent
    {
        public TrackedEvent(string userId, string eventName, IDictionary<string, object> properties, Options options)
        {
            UserId = userId;
            EventName = eventName;
            Properties = properties;
            Options = options;
        }

        public string UserId { get; }
        public string EventName { get; }
        public IDictionary<string, object> Properties { get; }
        public Options Options { get; }
    }
}
