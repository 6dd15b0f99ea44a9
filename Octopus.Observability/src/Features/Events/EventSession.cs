/*
 * Holds the state of one event session: the events collected so far, a completion flag, an
 * optional monitor error, and the user and monitor installation the session belongs to. The event
 * list and the completion flag share one lock, so adding events and marking the session complete
 * cannot interleave. Readers receive copies rather than the live list.
 */
using System;
using System.Collections.Generic;
using Octopus.Observability.MessageContracts.Features.Events;
using Octopus.Observability.MessageContracts.Features.Monitor;
using Octopus.Server.MessageContracts.Features.Observability;
using Octopus.Server.MessageContracts.Features.Projects.Releases.Deployments;
using Octopus.Server.MessageContracts.Features.Users;
using Octopus.TinyTypes;

namespace Octopus.Observability.Features.Events
{
    public class EventSession
    {
        readonly UserId userId;
        readonly KubernetesMonitorInstallationId monitorInstallationId;
        readonly List<EventResource> events;
        readonly object eventsLock = new object();
        
        public EventSession(EventSessionId sessionId, UserId userId, KubernetesMonitorInstallationId monitorInstallationId, DeploymentId resourceDeploymentId)
        {
            SessionId = sessionId;
            ResourceDeploymentId = resourceDeploymentId;
            this.userId = userId;
            this.monitorInstallationId = monitorInstallationId;
            events = new List<EventResource>();
        }
        
        public EventSessionId SessionId { get; }
        public DeploymentId ResourceDeploymentId { get; private set; }
        public MonitorErrorResource Error { get; private set; }
        public bool IsCompleted { get; private set; }

        /// <summary>
        /// Copies the list under the lock, so events added later do not change an array already
        /// returned.
        /// </summary>
        public IReadOnlyList<EventResource> GetEvents()
        {
            lock (eventsLock)
                return events.ToArray();
        }

        /// <summary>
        /// The completion check and the append happen inside the same lock as SetCompleted. Once
        /// SetCompleted has returned, every later call throws instead of adding events.
        /// </summary>
        public void AddEvents(ICollection<EventResource> lines)
        {
            lock (eventsLock)
            {
                if(IsCompleted)
                    throw new InvalidOperationException($"Unable to add events to a completed session {SessionId}");
            
                events.AddRange(lines);
            }
        }
        
        /// <summary>
        /// A later call replaces any earlier error.
        /// </summary>
        public void SetError(MonitorErrorResource error)
        {
            Error = error;
        }

        public void SetCompleted()
        {
            lock (eventsLock)
                IsCompleted = true;
        }

        /// <summary>
        /// Identity checks compare the stored ids with the equality operator; there is no other
        /// ownership state.
        /// </summary>
        public bool ValidateUserIdentity(UserId user)
        {
            return userId == user;
        }
        
        public bool ValidateMonitorIdentity(KubernetesMonitorInstallationId installationId)
        {
            return monitorInstallationId == installationId;
        }
    }
}
