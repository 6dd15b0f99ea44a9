/*
 * ResourceEventsSession holds the state of one request for resource events: the owning user, the
 * monitor installation allowed to fill it, the deployment whose sensitive values mask the events,
 * the collected events, an optional error and a completion flag. The public constructor creates an
 * empty open session, and the JSON constructor restores a stored one. The session takes one result
 * only, because AddEvents and SetError both mark it completed and AddEvents refuses a completed
 * session. Every access to the event list holds eventsLock, and readers get a copy.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Octopus.Core.Features.Kubernetes;
using Octopus.Observability.Features.Session;
using Octopus.Observability.MessageContracts.Features.Events;
using Octopus.Observability.MessageContracts.Features.Monitor;
using Octopus.Server.MessageContracts;
using Octopus.Server.MessageContracts.Features.Kubernetes;
using Octopus.Server.MessageContracts.Features.Kubernetes.KubernetesTinyTypes;
using Octopus.Server.MessageContracts.Features.Observability;
using Octopus.Server.MessageContracts.Features.Projects.Releases.Deployments;
using Octopus.Server.MessageContracts.Features.Users;

namespace Octopus.Observability.Features.Events;

public class ResourceEventsSession : IKubernetesSession<ResourceEventsSessionId>
{
    readonly List<KubernetesEventResource> events;
    /// <summary>
    /// Guards events, so an append and a read of the Events copy never overlap.
    /// </summary>
    readonly object eventsLock = new object();
    public ResourceEventsSession(ResourceEventsSessionId sessionId, UserId userId, KubernetesMonitorInstallationId monitorInstallationId, DeploymentId resourceDeploymentId)
    {
        SessionId = sessionId;
        UserId = userId;
        MonitorInstallationId = monitorInstallationId;
        ResourceDeploymentId = resourceDeploymentId;
        events = [];
    }

    /// <summary>
    /// Used when a stored session is deserialized, and a null or missing events value becomes an
    /// empty list so later reads and appends work.
    /// </summary>
    [JsonConstructor]
    private ResourceEventsSession(ResourceEventsSessionId sessionId, UserId userId, KubernetesMonitorInstallationId monitorInstallationId, DeploymentId resourceDeploymentId, List<KubernetesEventResource> events, MonitorErrorResource? error, bool isCompleted)
    {
        SessionId = sessionId;
        UserId = userId;
        MonitorInstallationId = monitorInstallationId;
        ResourceDeploymentId = resourceDeploymentId;
        this.events = events ?? [];
        Error = error;
        IsCompleted = isCompleted;
    }
    public ResourceEventsSessionId SessionId { get; private set; }
    public DeploymentId ResourceDeploymentId { get;private set; }
    public UserId UserId { get; private set; }
    public KubernetesMonitorInstallationId MonitorInstallationId { get; private set; }
    public MonitorErrorResource? Error { get; private set; }

    public bool IsCompleted { get; private set; }
    public IReadOnlyList<KubernetesEventResource> Events
    {
        get
        {
            // ToArray returns a snapshot, so callers never see or change the live list.
            lock (eventsLock)
                return events.ToArray();
        }
    }

    public void AddEvents(ICollection<KubernetesEventResource> lines, SensitiveStringArray sensitiveValues)
    {
        // Completion is one-way, so a second batch for the same session throws instead of mixing
        // results.
        if (IsCompleted)
        {
            throw new InvalidOperationException($"Unable to add events to a completed session {SessionId}");
        }

        // With no sensitive values, nothing needs masking and the events are added unchanged.
        if (sensitiveValues.Value.Length > 0)
        {
            var obfuscatedResults = new List<KubernetesEventResource>();
            foreach (var line in lines)
            {
                string obfuscatedEvent;

                try
                {
                    // Each event's manifest is masked against the deployment's sensitive values.
                    // If the manifest cannot be parsed, the event is still kept but its manifest
                    // becomes empty rather than being shown unmasked.
                    obfuscatedEvent = ManifestObfuscation.Obfuscate(line.Manifest.ToManifestWithSensitiveValues(), sensitiveValues);
                }
                catch (ManifestParserException)
                {
                    obfuscatedEvent = string.Empty;
                }

                obfuscatedResults.Add(new KubernetesEventResource(
                        line.FirstObservedTime,
                        line.LastObservedTime,
                        line.Count,
                        line.Action,
                        line.Reason,
                        line.Note,
                        line.ReportingController,
                        line.ReportingInstance,
                        line.Type,
                        obfuscatedEvent
                    )
                );
            }

            // The masked list is built outside the lock, so the lock is held only for the append.
            lock (eventsLock)
                events.AddRange(obfuscatedResults);
        }
        else
        {
            lock (eventsLock)
                events.AddRange(lines);
        }

        // A single AddEvents call completes the session, even when the list of events is empty.
        IsCompleted = true;
    }

    /// <summary>
    /// SetError has no completion check, so it also replaces the error and keeps the session
    /// completed when called after AddEvents.
    /// </summary>
    public void SetError(MonitorErrorResource error)
    {
        Error = error;
        IsCompleted = true;
    }
}
