using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;

namespace Octopus.Core.Features.Telemetry.BehaviouralTelemetry.Events
{
    /// <summary>
    /// An analytics event: a name, a time and named string properties. Anonymized properties are
    /// sent as a SHA-256 hash of their value.
    /// </summary>
    public abstract class BehaviouralAnalyticsEvent
    {
        readonly Dictionary<string, string> eventProperties = new();

        protected BehaviouralAnalyticsEvent(string eventName, DateTimeOffset time)
        {
            EventName = eventName;
            Time = time;
        }

        public string EventName { get; }
        public DateTimeOffset Time { get; }
        public IReadOnlyDictionary<string, string> EventProperties => eventProperties;

        public BehaviouralAnalyticsEvent SetEventProperty(string name, string value)
        {
            eventProperties[name] = value;
            return this;
        }

        public BehaviouralAnalyticsEvent SetAnonymizedEventProperty(string name, string value)
            => SetEventProperty(name, Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(value))));
    }
}
