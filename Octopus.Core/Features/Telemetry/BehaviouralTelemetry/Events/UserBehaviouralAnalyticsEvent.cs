/*
 * Adds the acting user's id to an analytics event; the name and time pass through to the base.
 */
using System;
using Octopus.Server.MessageContracts.Features.Users;

namespace Octopus.Core.Features.Telemetry.BehaviouralTelemetry.Events
{
    /// <summary>
    /// An analytics event caused by a user.
    /// </summary>
    public abstract class UserBehaviouralAnalyticsEvent : BehaviouralAnalyticsEvent
    {
        protected UserBehaviouralAnalyticsEvent(string eventName, UserId userId, DateTimeOffset time) : base(eventName, time)
        {
            UserId = userId;
        }

        /// <summary>
        /// Kept as a property, not added to EventProperties, so it is never hashed or set as a
        /// named property.
        /// </summary>
        public UserId UserId { get; }
    }
}
