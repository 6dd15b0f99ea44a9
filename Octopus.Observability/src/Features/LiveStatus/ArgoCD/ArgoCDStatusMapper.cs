/*
 * Translates Argo CD application health, application sync and Git sync values into the
 * observability model's health and sync codes.
 */
using Octopus.Core.Model.Kubernetes.ArgoCD;
using Octopus.Observability.Models;

namespace Octopus.Observability.Features.LiveStatus.ArgoCD;

public static class ArgoCDStatusMapper
{
    /// <summary>
    /// Each named Argo CD health state maps to the code of the same name. Any other value becomes
    /// NotApplicable, so Unknown is reported only when Argo CD itself says Unknown.
    /// </summary>
    public static HealthStatusCode MapArgoCDApplicationHealthStatus(this ArgoCDApplicationHealthStatus status)
    {
        return status switch
        {
            ArgoCDApplicationHealthStatus.Unknown => HealthStatusCode.Unknown,
            ArgoCDApplicationHealthStatus.Progressing => HealthStatusCode.Progressing,
            ArgoCDApplicationHealthStatus.Healthy => HealthStatusCode.Healthy,
            ArgoCDApplicationHealthStatus.Suspended => HealthStatusCode.Suspended,
            ArgoCDApplicationHealthStatus.Degraded => HealthStatusCode.Degraded,
            ArgoCDApplicationHealthStatus.Missing => HealthStatusCode.Missing,
            _ => HealthStatusCode.NotApplicable,
        };
    }

    /// <summary>
    /// Synced becomes InSync, and unrecognised values fall back to NotApplicable.
    /// </summary>
    public static SyncStatusCode MapArgoCDApplicationSyncStatus(this ArgoCDApplicationSyncStatus status)
    {
        return status switch
        {
            ArgoCDApplicationSyncStatus.Unknown => SyncStatusCode.Unknown,
            ArgoCDApplicationSyncStatus.Synced => SyncStatusCode.InSync,
            ArgoCDApplicationSyncStatus.OutOfSync => SyncStatusCode.OutOfSync,
            _ => SyncStatusCode.NotApplicable
        };
    }

    /// <summary>
    /// Git OutOfSync maps to GitDrift rather than OutOfSync, keeping Git drift apart from
    /// application drift. Unlike the other mappers, any other value falls back to Unknown.
    /// </summary>
    public static SyncStatusCode MapArgoCDGitSyncStatus(ArgoCDGitSyncStatusCode status)
    {
        return status switch
        {
            ArgoCDGitSyncStatusCode.InSync => SyncStatusCode.InSync,
            ArgoCDGitSyncStatusCode.OutOfSync => SyncStatusCode.GitDrift,
            _ => SyncStatusCode.Unknown
        };
    }
}
