/*
 * Summarises a resource's manifest metadata: kind, labels, annotations and creation time.
 * Subclasses add container names for pods and per-source sync details for Argo CD applications.
 * Two small records hold a labelled link and one source's sync details.
 */
using System;
using System.Collections.Generic;

namespace Octopus.Observability.MessageContracts.Features.Kubernetes;

public class ManifestSummaryResource
{
    /// <summary>
    /// Labels and Annotations keep the caller's dictionaries by reference, so later changes to them
    /// show through this object.
    /// </summary>
    public ManifestSummaryResource(string kind, Dictionary<string, string> labels, Dictionary<string, string> annotations, DateTimeOffset creationTimestamp)
    {
        Kind = kind;
        Labels = labels;
        Annotations = annotations;
        CreationTimestamp = creationTimestamp;
    }

    /// <summary>
    /// Kind alone has a public setter and can change after construction; the other members are
    /// fixed once built.
    /// </summary>
    public string Kind { get; set; }
    public Dictionary<string, string> Labels { get; private set; }
    public Dictionary<string, string> Annotations { get; private set; }
    public DateTimeOffset CreationTimestamp { get; private set; }
}

public class PodManifestSummaryResource : ManifestSummaryResource
{
    public PodManifestSummaryResource(string kind, Dictionary<string, string> labels, Dictionary<string, string> annotations, DateTimeOffset creationTimestamp, IReadOnlyCollection<string> containers) : base(kind, labels, annotations, creationTimestamp)
    {
        // The container collection is kept by reference, like the base class's dictionaries.
        Containers = containers;
    }

    public IReadOnlyCollection<string> Containers { get; private set; }
}

/// <summary>
/// Positional record, so two links with equal Label and Uri compare equal.
/// </summary>
public record ExternalLinkResource(string Label, string Uri);

public class ArgoCDApplicationManifestSummaryResource : ManifestSummaryResource
{
    public ArgoCDApplicationManifestSummaryResource(string kind, Dictionary<string, string> labels, Dictionary<string, string> annotations, DateTimeOffset creationTimestamp, IReadOnlyCollection<ArgoCDApplicationSourceSyncDetailResource> sourceSyncDetails) : base(kind, labels, annotations, creationTimestamp)
    {
        SourceSyncDetails = sourceSyncDetails;
    }

    /// <summary>
    /// Get-only, so it can be set only in the constructor.
    /// </summary>
    public IReadOnlyCollection<ArgoCDApplicationSourceSyncDetailResource> SourceSyncDetails { get; }
}

/// <summary>
/// Positional record with value equality over all four members.
/// </summary>
public record ArgoCDApplicationSourceSyncDetailResource(string Revision, string RepositoryUrl, string Name, bool IsHelmSource);
