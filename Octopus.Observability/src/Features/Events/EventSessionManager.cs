/*
 * Holds short-lived event sessions in an in-memory cache so a user can ask for events about a
 * deployment and a monitor installation can fill them in later. A session is created for a user,
 * monitor installation and deployment. The monitor then adds masked events, an error or
 * completion, and each of those calls is checked against the session's monitor identity. The user
 * reads the session back through a user-checked lookup, which drops it from the cache once it is
 * completed. Sessions expire ten minutes after creation, and the cache holds at most fifty.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Extensions.Caching.Memory;
using Microsoft.Extensions.Options;
using Octopus.Core.Features.Kubernetes;
using Octopus.Core.Security.Permissions;
using Octopus.Observability.MessageContracts.Features.Events;
using Octopus.Observability.MessageContracts.Features.Monitor;
using Octopus.Server.MessageContracts.Base;
using Octopus.Server.MessageContracts.Features.Kubernetes.KubernetesTinyTypes;
using Octopus.Server.MessageContracts.Features.Observability;
using Octopus.Server.MessageContracts.Features.Users;

namespace Octopus.Observability.Features.Events;

public class EventSessionManager
{
    /// <summary>
    /// Each session counts as one unit against the cache's size limit, so the limit becomes a count
    /// of sessions.
    /// </summary>
    private const long EventSessionSize = 1;
    
    /// <summary>
    /// Used as the cache SizeLimit; with a size of one per entry, at most 50 sessions can be held
    /// at once.
    /// </summary>
    private const long MaximumEventSessions = 50;
    
    /// <summary>
    /// This is an absolute expiry, so a session disappears ten minutes after creation whether or
    /// not it is read or written in between.
    /// </summary>
    private static readonly TimeSpan EventSessionExpiry = TimeSpan.FromMinutes(10);

    /// <summary>
    /// Keyed by EventSessionId and owned by this instance, so sessions are visible only to callers
    /// that share the same manager.
    /// </summary>
    private readonly MemoryCache eventSessions;

    public EventSessionManager()
    {
        var options = new MemoryCacheOptions{ SizeLimit = MaximumEventSessions };
        eventSessions = new MemoryCache(options);
    }

    /// <summary>
    /// Generates a fresh Guid-based id, stores the session and then reads it back. MemoryCache does
    /// not store an entry that would push it past SizeLimit, so reading back is how a full cache is
    /// detected.
    /// </summary>
    public EventSession CreateSession(UserId userId, KubernetesMonitorInstallationId monitorInstallationId, Octopus.Server.MessageContracts.Features.Projects.Releases.Deployments.DeploymentId resourceDeploymentId)
    {
        var session = new EventSession(new EventSessionId(Guid.NewGuid()), userId, monitorInstallationId, resourceDeploymentId);
        eventSessions.Set(session.SessionId, session, new MemoryCacheEntryOptions { Size = EventSessionSize, AbsoluteExpirationRelativeToNow = EventSessionExpiry});

        // A miss here means the cache refused the entry. The message reports the current count
        // against the limit, for example 50/50.
        if (!eventSessions.TryGetValue(session.SessionId, out EventSession? createdSession) || createdSession == null)
        {
            throw new EventSessionException(session.SessionId, $"Failed to create new event session due to too many existing sessions {eventSessions.Count}/{MaximumEventSessions}, please try again later");
        }
        return createdSession;
    }

    /// <summary>
    /// The caller must own the session before it is returned. Unknown or expired ids throw
    /// EventSessionException from GetSession.
    /// </summary>
    public EventSession GetAndRemoveCompletedSessionForUser(EventSessionId sessionId, UserId userId)
    {
        var session = GetSession(sessionId);
        if (!session.ValidateUserIdentity(userId))
        {
            throw new UserDoesNotHaveAccessException($"User does not have access to this session {sessionId}");
        }

        // A completed session is removed here, so this read is its last one, while the returned
        // object still carries its events. An incomplete session stays in the cache so the user
        // can poll again.
        if (session.IsCompleted)
        {
            RemoveSession(sessionId);
        }

        return session;
    }

    /// <summary>
    /// Authorises by monitor installation rather than by user, and a mismatch throws
    /// InvalidOperationException. Every monitor-side write goes through this check.
    /// </summary>
    public EventSession GetSessionForMonitor(EventSessionId sessionId, KubernetesMonitorInstallationId monitorInstallationId)
    {
        var session = GetSession(sessionId);
        if (!session.ValidateMonitorIdentity(monitorInstallationId))
        {
            throw new InvalidOperationException($"Kubernetes Monitor does not have access to this session {sessionId}");
        }
        return session;
    }

    /// <summary>
    /// With no sensitive values, events are stored exactly as given. Otherwise each event is
    /// rebuilt with its manifest masked against those values.
    /// </summary>
    public void AddEventsToSession(EventSessionId sessionId, KubernetesMonitorInstallationId monitorInstallationId, List<EventResource> events,
        SensitiveStringArray sensitiveValues)
    {
        var session = GetSessionForMonitor(sessionId, monitorInstallationId);
        
        if (!sensitiveValues.Value.Any())
        {
            session.AddEvents(events);    
            return;
        }

        // Obfuscate any sensitive values
        var obfuscatedEvents = new List<EventResource>();
        
        foreach (var eventResource in events)
        {
            // Need to call .ToManifestWithSensitiveValues() without a masker, because at this point the sensitive values
            // from variables are replaced with their values, e.g. 20 --> '#{Value}'
            // The masker is now going to replace any string-typed values in the data being masked.
            // For example, it will mask `"Value": "somepwd"`
            // It mustn't mask `"Value": 20`
            
            string obfuscatedString;
            try
            {
                // The manifest is re-read with its sensitive-value markers and masked with no
                // custom masker, and the result replaces the original manifest text.
                obfuscatedString = ManifestObfuscation.Obfuscate(
                    eventResource.Manifest.ToManifestWithSensitiveValues(), 
                    sensitiveValues,
                    customMasker: null
                );
            }
            catch (ManifestParserException)
            {
                // Data payloads allow binary data - https://kubernetes.io/docs/concepts/configuration/secret/#details
                // So despite it being a .Value property, it might also not be json.
                // In that case, we don't want to display it to customers anyway, so we'll return an
                // empty string
                obfuscatedString = string.Empty;
            }

            // Only the manifest differs from the source event: every other field is copied as is,
            // and the manifest is an empty string when parsing failed.
            obfuscatedEvents.Add(new EventResource(
                eventResource.FirstObservedTime,
                eventResource.LastObservedTime,
                eventResource.Count,
                eventResource.Action,
                eventResource.Reason,
                eventResource.Note,
                eventResource.ReportingController,
                eventResource.ReportingInstance,
                eventResource.Type,
                obfuscatedString));
        }

        // The masked events are added in one call after the loop, so a parse failure in one event
        // still lets the rest through.
        session.AddEvents(obfuscatedEvents);
    }

    /// <summary>
    /// Routed through the monitor check, so only the owning monitor installation can set the
    /// session's error.
    /// </summary>
    public void SetError(EventSessionId sessionId, KubernetesMonitorInstallationId monitorInstallationId,
        MonitorErrorResource error)
    {
        var session = GetSessionForMonitor(sessionId, monitorInstallationId);
        
        session.SetError(error);
    }

    /// <summary>
    /// Completion is also gated by the monitor check; once it is set, the next user fetch removes
    /// the session.
    /// </summary>
    public void SetCompleted(EventSessionId sessionId, KubernetesMonitorInstallationId monitorInstallationId)
    {
        var session = GetSessionForMonitor(sessionId, monitorInstallationId);
        
        session.SetCompleted();
    }

    /// <summary>
    /// Expired, evicted and already removed ids all look the same here: TryGetValue misses and
    /// EventSessionException is thrown.
    /// </summary>
    private EventSession GetSession(EventSessionId sessionId)
    {
        if (!eventSessions.TryGetValue(sessionId, out EventSession? session) || session == null)
        {
            throw new EventSessionException(sessionId, $"Failed to find session with ID {sessionId}");
        }

        return session;
    }

    /// <summary>
    /// Removal does not affect the session object the caller already holds.
    /// </summary>
    private void RemoveSession(EventSessionId sessionId)
    {
        eventSessions.Remove(sessionId);
    }
}
