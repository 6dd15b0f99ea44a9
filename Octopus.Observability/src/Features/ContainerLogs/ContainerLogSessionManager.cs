/*
 * Keeps container log sessions in an in-memory cache capped at 50 entries, each expiring ten
 * minutes after creation. A user starts a session with CreateSession. The Kubernetes monitor then
 * pushes lines, an error and completion through methods that check its installation ID. The user
 * polls with GetAndRemoveCompletedSessionForUser, which drops the session once it is completed.
 * Lookups of unknown or expired IDs throw ContainerLogSessionException.
 */
using System;
using System.Collections.Generic;
using Microsoft.Extensions.Caching.Memory;
using Octopus.Core.Security.Permissions;
using Octopus.Observability.MessageContracts.Features.ContainerLogs;
using Octopus.Observability.MessageContracts.Features.Monitor;
using Octopus.Server.MessageContracts;
using Octopus.Server.MessageContracts.Features.Observability;
using Octopus.Server.MessageContracts.Features.Projects.Releases.Deployments;
using Octopus.Server.MessageContracts.Features.Users;
using Octopus.Shared.Diagnostics;
using Octopus.TinyTypes;

namespace Octopus.Observability.Features.ContainerLogs
{
    public class ContainerLogSessionManager
    {
        /// <summary>
        /// Absolute, not sliding: a session is gone ten minutes after creation even if the monitor
        /// is still sending lines.
        /// </summary>
        private static readonly TimeSpan LogSessionExpiry = TimeSpan.FromMinutes(10);
        /// <summary>
        /// Every entry has size 1 against a SizeLimit of MaximumLogSessions, so the limit is a
        /// count of sessions, and the 51st live session is refused.
        /// </summary>
        private const long LogSessionSize = 1;
        private const long MaximumLogSessions = 50;
        private readonly MemoryCache logSessions;

        public ContainerLogSessionManager()
        {
            var memoryCacheOptions = new MemoryCacheOptions { SizeLimit = MaximumLogSessions };
            logSessions = new MemoryCache(memoryCacheOptions);
        }

        public ContainerLogSession CreateSession(UserId userId, KubernetesMonitorInstallationId monitorInstallationId, DeploymentId resourceDeploymentId)
        {
            var session = new ContainerLogSession(new ContainerLogSessionId(Guid.NewGuid()), userId, monitorInstallationId, resourceDeploymentId);

            // When adding this entry would exceed the size limit, MemoryCache skips it instead of
            // throwing, so the read-back below is the only signal of failure.
            logSessions.Set(session.SessionId, session, new MemoryCacheEntryOptions { Size = LogSessionSize, AbsoluteExpirationRelativeToNow = LogSessionExpiry });

            // Check it was actually added to the cache, we do it this way rather than checking the count as there is some asynchronous compaction that occurs that makes the timing unpredictable
            if (!logSessions.TryGetValue(session.SessionId, out ContainerLogSession? newSession) || newSession == null)
                throw new ContainerLogSessionException(session.SessionId, $"Failed to create new log session due to too many existing sessions {logSessions.Count}/{MaximumLogSessions}, please try again later");

            return newSession;
        }

        /// <summary>
        /// The user check comes before removal, so a different user can't evict someone else's
        /// session. While the monitor hasn't completed, the session stays cached for further polls.
        /// Once the call that sees IsCompleted has run, any later call with that ID throws
        /// ContainerLogSessionException.
        /// </summary>
        public ContainerLogSession GetAndRemoveCompletedSessionForUser(ContainerLogSessionId sessionId, UserId userId)
        {
            var session = GetSession(sessionId);

            if (!session.ValidateUserIdentity(userId))
                throw new UserDoesNotHaveAccessException($"User does not have access to this session {sessionId}");

            if (session.IsCompleted)
                RemoveSession(sessionId);

            return session;
        }

        public ContainerLogSession GetSessionForMonitor(ContainerLogSessionId sessionId, KubernetesMonitorInstallationId monitorInstallationId)
        {
            var session = GetSession(sessionId);

            if (!session.ValidateMonitorIdentity(monitorInstallationId))
                throw new InvalidOperationException($"Kubernetes Monitor does not have access to this session {sessionId}");

            return session;
        }

        public void AddLogsToSession(
            ContainerLogSessionId sessionId,
            KubernetesMonitorInstallationId monitorInstallationId,
            List<ContainerLogLineResource> containerLogLines,
            SensitiveStringArray sensitiveValues)
        {
            var session = GetSessionForMonitor(sessionId, monitorInstallationId);

            // With no sensitive values, the lines are stored as given and the masker is skipped.
            if (sensitiveValues.Value.Length == 0)
            {
                session.AddLogLines(containerLogLines);
                return;
            }

            var sanitisedLogLines = new List<ContainerLogLineResource>();
            // Each output the masker passes to this callback becomes a new line, stamped with the
            // original line's timestamp and collected in sanitisedLogLines.
            var sensitiveValueMasker = new SensitiveValueMasker<NodaTime.Instant>(
                (maskingOutput, timestamp) => sanitisedLogLines.Add(new ContainerLogLineResource(timestamp, maskingOutput)),
                sensitiveValues.Value,
                null);

            foreach (var logLine in containerLogLines)
            {
                sensitiveValueMasker.SafeSanitize(logLine.Message, logLine.Timestamp);
            }

            // Stored as one batch only after every line is masked, so a reader never sees a partly
            // masked batch.
            session.AddLogLines(sanitisedLogLines);
        }

        public void SetError(ContainerLogSessionId sessionId, KubernetesMonitorInstallationId monitorInstallationId, MonitorErrorResource error)
        {
            GetSessionForMonitor(sessionId, monitorInstallationId).SetError(error);
        }

        public void SetCompleted(ContainerLogSessionId sessionId, KubernetesMonitorInstallationId monitorInstallationId)
        {
            GetSessionForMonitor(sessionId, monitorInstallationId).SetCompleted();
        }

        /// <summary>
        /// A missing entry covers both unknown IDs and sessions the cache has evicted or expired.
        /// </summary>
        ContainerLogSession GetSession(ContainerLogSessionId sessionId)
        {
            if (!logSessions.TryGetValue(sessionId, out ContainerLogSession? session) || session == null)
                throw new ContainerLogSessionException(sessionId, $"Failed to find session with ID {sessionId}");

            return session;
        }

        void RemoveSession(ContainerLogSessionId sessionId)
        {
            logSessions.Remove(sessionId);
        }
    }
}
