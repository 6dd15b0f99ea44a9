/*
 * Manages Kubernetes resource event sessions in an in-memory cache that holds at most 50 sessions,
 * each removed ten minutes after it is created. A user opens a session. The monitor, identified by
 * its installation ID, then appends events, an error or completion. The user reads the session
 * back through GetAndRemoveCompletedSessionForUser, which removes it once it is completed. Unless
 * the list of sensitive values is empty, each incoming event's manifest is rebuilt with those
 * values before the event is stored.
 */
using System;
using System.Collections.Generic;
using Microsoft.Extensions.Caching.Memory;
using Octopus.Core.Features.Kubernetes;
using Octopus.Core.Security.Permissions;
using Octopus.Observability.MessageContracts.Features.Events;
using Octopus.Observability.MessageContracts.Features.Monitor;
using Octopus.Server.MessageContracts;
using Octopus.Server.MessageContracts.Features.Kubernetes;
using Octopus.Server.MessageContracts.Features.Observability;
using Octopus.Server.MessageContracts.Features.Projects.Releases.Deployments;
using Octopus.Server.MessageContracts.Features.Users;
using Octopus.TinyTypes;

namespace Octopus.Observability.Features.Events
{
    public class ResourceEventsSessionManager
    {
        private static readonly TimeSpan SessionExpiry = TimeSpan.FromMinutes(10);
        /// <summary>
        /// Size 1 per entry against a SizeLimit of MaximumSessions makes the limit a count of
        /// sessions.
        /// </summary>
        private const long SessionSize = 1;
        private const long MaximumSessions = 50;
        private readonly MemoryCache resourceEventsSessions;

        public ResourceEventsSessionManager()
        {
            var memoryCacheOptions = new MemoryCacheOptions { SizeLimit = MaximumSessions };
            resourceEventsSessions = new MemoryCache(memoryCacheOptions);
        }

        public ResourceEventsSession CreateSession(UserId userId, KubernetesMonitorInstallationId monitorInstallationId, DeploymentId resourceDeploymentId)
        {
            var session = new ResourceEventsSession(new ResourceEventsSessionId(Guid.NewGuid()), userId, monitorInstallationId, resourceDeploymentId);

            // MemoryCache drops an entry that would push the total size over SizeLimit without
            // throwing. The TryGetValue that follows is therefore what detects a full cache, and
            // the count in the error message is only informative.
            resourceEventsSessions.Set(session.SessionId, session, new MemoryCacheEntryOptions { Size = SessionSize, AbsoluteExpirationRelativeToNow = SessionExpiry });

            // Check it was actually added to the cache, we do it this way rather than checking the count as there is some asynchronous compaction that occurs that makes the timing unpredictable
            if (!resourceEventsSessions.TryGetValue(session.SessionId, out ResourceEventsSession? newSession) || newSession == null)
                throw new ResourceEventsSessionException(session.SessionId, $"Failed to create new event session due to too many existing sessions {resourceEventsSessions.Count}/{MaximumSessions}, please try again later");

            return newSession;
        }

        /// <summary>
        /// The user identity is checked before removal, so only the owner can remove the session.
        /// An incomplete session stays cached for further polling. Once the call that observes
        /// IsCompleted returns, later calls with that ID throw ResourceEventsSessionException.
        /// </summary>
        public ResourceEventsSession GetAndRemoveCompletedSessionForUser(ResourceEventsSessionId sessionId, UserId userId)
        {
            var session = GetSession(sessionId);

            if (!session.ValidateUserIdentity(userId))
                throw new UserDoesNotHaveAccessException($"User does not have access to this session {sessionId}");

            if (session.IsCompleted)
                RemoveSession(sessionId);

            return session;
        }

        public ResourceEventsSession GetSessionForMonitor(ResourceEventsSessionId sessionId, KubernetesMonitorInstallationId monitorInstallationId)
        {
            var session = GetSession(sessionId);

            if (!session.ValidateMonitorIdentity(monitorInstallationId))
                throw new InvalidOperationException($"Kubernetes Monitor does not have access to this session {sessionId}");

            return session;
        }

        public void AddEventsToSession(ResourceEventsSessionId sessionId, KubernetesMonitorInstallationId monitorInstallationId, List<KubernetesEventResource> events, SensitiveStringArray sensitiveValues)
        {
            var session = GetSessionForMonitor(sessionId, monitorInstallationId);

            // With an empty sensitive list, events are stored untouched and no manifest is parsed.
            if (sensitiveValues.Value.Length == 0)
            {
                session.AddEvents(events);
                return;
            }

            var sanitisedEvents = new List<KubernetesEventResource>();

            foreach (var ev in events)
            {
                string obfuscatedManifest;
                // A ManifestParserException keeps the event but replaces its manifest with an
                // empty string, so one manifest that can't be parsed doesn't fail the rest of the
                // batch.
                try
                {
                    obfuscatedManifest = ManifestObfuscation.Obfuscate(ev.Manifest
                        .ToManifestWithSensitiveValues(), sensitiveValues, null, null);
                }
                catch (ManifestParserException)
                {
                    obfuscatedManifest = string.Empty;
                }

                // Every field except the manifest is copied unchanged, so counts and observed
                // times match what the monitor sent.
                var obfuscatedEventResource = new KubernetesEventResource(ev.FirstObservedTime,
                    ev.LastObservedTime,
                    ev.Count,
                    ev.Action,
                    ev.Reason,
                    ev.Note,
                    ev.ReportingController,
                    ev.ReportingInstance,
                    ev.Type,
                    obfuscatedManifest);

                sanitisedEvents.Add(obfuscatedEventResource);
            }

            // Added as one batch only after every event is processed. Any exception other than
            // ManifestParserException propagates before this line and leaves the session
            // unchanged.
            session.AddEvents(sanitisedEvents);
        }

        public void SetError(ResourceEventsSessionId sessionId, KubernetesMonitorInstallationId monitorInstallationId, MonitorErrorResource error)
        {
            GetSessionForMonitor(sessionId, monitorInstallationId).SetError(error);
        }

        public void SetCompleted(ResourceEventsSessionId sessionId, KubernetesMonitorInstallationId monitorInstallationId)
        {
            GetSessionForMonitor(sessionId, monitorInstallationId).SetCompleted();
        }

        /// <summary>
        /// Unknown, expired and evicted IDs all end here as ResourceEventsSessionException.
        /// </summary>
        ResourceEventsSession GetSession(ResourceEventsSessionId sessionId)
        {
            if (!resourceEventsSessions.TryGetValue(sessionId, out ResourceEventsSession? session) || session == null)
                throw new ResourceEventsSessionException(sessionId, $"Failed to find session with ID {sessionId}");

            return session;
        }

        void RemoveSession(ResourceEventsSessionId sessionId)
        {
            resourceEventsSessions.Remove(sessionId);
        }
    }
}
