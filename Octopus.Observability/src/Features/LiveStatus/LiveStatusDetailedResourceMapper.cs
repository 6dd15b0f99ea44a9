// ReSharper disable UseObjectOrCollectionInitializer
// ReSharper disable ConvertToUsingDeclaration

using System;
using System.Collections.Generic;
using System.Linq;
using NodaTime;
using NodaTime.Extensions;
using Octopus.Core.Features.Kubernetes;
using Octopus.Core.Features.Kubernetes.ArgoCD;
using Octopus.Core.Features.Kubernetes.ManifestSanitizers;
using Octopus.Core.Features.Kubernetes.ArgoCD.MessageContracts;
using Octopus.Core.Model.Kubernetes.ArgoCD;
using Octopus.Observability.Features.LiveStatus.ArgoCD;
using Octopus.Observability.MessageContracts.Features.Kubernetes;
using Octopus.Observability.Models;
using Octopus.Server.MessageContracts;
using Octopus.Server.MessageContracts.Features.Kubernetes.KubernetesTinyTypes;
using Octopus.Shared.Diagnostics;
using YamlDotNet.RepresentationModel;

namespace Octopus.Observability.Features.LiveStatus
{
    /// <summary>
    /// Turns monitored Kubernetes resources and Argo CD applications into
    /// KubernetesLiveStatusDetailedResource objects for the live status view. Resources that are
    /// present are the root of a tree: each node finds its own children in a lookup keyed by parent
    /// id, and mapping recurses down that tree. Each node with a manifest also gets a summary
    /// parsed from YAML. The summary holds the metadata labels, annotations and creation timestamp,
    /// plus container names for Pods or per-source sync revisions for Argo CD applications. Label
    /// and annotation values go through the sensitive value masker, and OverrideSyncStatusToUnknown
    /// can afterwards rewrite the sync status across a whole mapped tree.
    /// </summary>
    public static class LiveStatusDetailedResourceMapper
    {
        /// <summary>
        /// The kind value that selects the Pod summary, and the YAML keys read from manifests; the
        /// Pod path reads spec, then containers, then name.
        /// </summary>
        private const string PodKind = "Pod";
        private const string PodManifestSpecKey = "spec";
        private const string PodManifestContainersKey = "containers";
        private const string PodManifestContainerNameKey = "name";
        private const string MetadataKey = "metadata";
        private const string LabelsKey = "labels";
        private const string AnnotationsKey = "annotations";
        private const string CreationTimestampKey = "creationTimestamp";

        /// <summary>
        /// Builds the root of a tree: the children come from the lookup, and both the desired
        /// resource id and the live resource id are carried, so this is the only map that has both.
        /// </summary>
        public static KubernetesLiveStatusDetailedResource MapPresentResource(PresentKubernetesMonitoredResource resource,
            ILookup<KubernetesMonitoredResourceId, (ChildKubernetesMonitoredResource resource, ManifestWithSensitiveValues manifest)> parentLookup,
            ManifestWithSensitiveValues manifest,
            SensitiveStringArray sensitiveValueArray,
            Instant now)
        {
            // The ILookup indexer gives an empty sequence for an id it does not hold, so a
            // resource with no children gets an empty array. Recursion goes on while children have
            // entries of their own.
            var children = parentLookup[resource.Id].Select(c => MapChildResource(c.resource, parentLookup, c.manifest, sensitiveValueArray, now)).ToArray();
            // A null manifest gives a null ManifestSummary rather than an error.
            var manifestSummaryResource = MapManifest(manifest, sensitiveValueArray);

            return new KubernetesLiveStatusDetailedResource(resource.Name,
                resource.GroupVersionKind.Kind,
                KubernetesResourceStatusMapper.MapHealthStatus(resource.HealthStatus, now, resource.LastUpdated),
                resource.ResourceSourceId,
                resource.ResourceSourceType,
                resource.LastUpdated,
                children,
                resource.DesiredResourceId,
                resource.Id)
            {
                Namespace = resource.KubernetesNamespace,
                ManifestSummary = manifestSummaryResource,
                SyncStatus = KubernetesResourceStatusMapper.MapSyncStatus(resource.SyncStatus),
                HealthStatusMessage = resource.HealthStatus?.Message,
                SyncStatusMessage = resource.SyncStatus?.Message
            };
        }

        /// <summary>
        /// A missing resource has no manifest and no children, and no live resource id is passed.
        /// Only the desired id identifies it, and ManifestSummary is left unset.
        /// </summary>
        public static KubernetesLiveStatusDetailedResource MapMissingResource(MissingKubernetesMonitoredResource resource, Instant now)
        {
            return new KubernetesLiveStatusDetailedResource(resource.Name,
                resource.GroupVersionKind.Kind,
                KubernetesResourceStatusMapper.MapHealthStatus(resource.HealthStatus, now, resource.LastUpdated),
                resource.ResourceSourceId,
                resource.ResourceSourceType,
                resource.LastUpdated,
                Array.Empty<KubernetesLiveStatusDetailedResource>(),
                resource.DesiredResourceId)
            {
                Namespace = resource.KubernetesNamespace,
                SyncStatus = KubernetesResourceStatusMapper.MapSyncStatus(resource.SyncStatus),
                HealthStatusMessage = resource.HealthStatus?.Message,
                SyncStatusMessage = resource.SyncStatus?.Message
            };
        }

        /// <summary>
        /// The name, kind, namespace, source id, last update time and id come from the desired
        /// resource. Only the health and sync state come from the unknown monitored resource.
        /// </summary>
        public static KubernetesLiveStatusDetailedResource MapUnknownResource(UnknownKubernetesMonitoredResource resource, DesiredResource kubernetesDesiredResource, Instant now)
        {
            // The source type depends on the runtime type of the desired resource. Any subtype
            // other than the two shown throws ArgumentOutOfRangeException.
            var resourceSourceType = kubernetesDesiredResource switch
            {
                KubernetesDesiredResource => ResourceSourceType.KubernetesMonitor,
                ArgoCDDesiredResource => ResourceSourceType.ArgoCDApplication,
                _ => throw new ArgumentOutOfRangeException(nameof(kubernetesDesiredResource))
            };

            return new KubernetesLiveStatusDetailedResource(kubernetesDesiredResource.Name,
                kubernetesDesiredResource.GroupVersionKind.Kind,
                KubernetesResourceStatusMapper.MapHealthStatus(resource.HealthStatus, now, resource.LastUpdated),
                kubernetesDesiredResource.ResourceSourceId,
                resourceSourceType,
                kubernetesDesiredResource.LastUpdated,
                Array.Empty<KubernetesLiveStatusDetailedResource>(),
                kubernetesDesiredResource.Id)
            {
                Namespace = kubernetesDesiredResource.KubernetesNamespace,
                SyncStatus = KubernetesResourceStatusMapper.MapSyncStatus(resource.SyncStatus),
                HealthStatusMessage = resource.HealthStatus?.Message,
                SyncStatusMessage = resource.SyncStatus?.Message
            };
        }

        /// <summary>
        /// Same recursion as MapPresentResource, but the desired id is null and no sync status or
        /// sync message is set. OverrideSyncStatusToUnknown therefore leaves these nodes alone if
        /// their SyncStatus stays null.
        /// </summary>
        public static KubernetesLiveStatusDetailedResource MapChildResource(ChildKubernetesMonitoredResource resource,
            ILookup<KubernetesMonitoredResourceId, (ChildKubernetesMonitoredResource resource, ManifestWithSensitiveValues manifest)> parentLookup,
            ManifestWithSensitiveValues manifest,
            SensitiveStringArray sensitiveValueArray,
            Instant now)
        {
            var children = parentLookup[resource.Id].Select(c => MapChildResource(c.resource, parentLookup, c.manifest, sensitiveValueArray, now)).ToArray();

            var manifestSummaryResource = MapManifest(manifest, sensitiveValueArray);

            return new KubernetesLiveStatusDetailedResource(resource.Name,
                resource.GroupVersionKind.Kind,
                KubernetesResourceStatusMapper.MapHealthStatus(resource.HealthStatus, now, resource.LastUpdated),
                resource.ResourceSourceId,
                resource.ResourceSourceType,
                resource.LastUpdated,
                children,
                null,
                resource.Id)
            {
                Namespace = resource.KubernetesNamespace,
                ManifestSummary = manifestSummaryResource,
                HealthStatusMessage = resource.HealthStatus?.Message
            };
        }

        /// <summary>
        /// An Argo CD application maps to a single node of kind "Application" with no children and
        /// no live resource id. Its desired id is built from the application Uid, and LastModified
        /// serves both as the last update time and as the time given to health mapping.
        /// </summary>
        public static KubernetesLiveStatusDetailedResource MapArgoCDApplication(ArgoCDApplication application,
            ManifestWithSensitiveValues manifest,
            SensitiveStringArray sensitiveValueArray,
            ArgoCDGateway gateway,
            Instant now)
        {
            var manifestSummaryResource = MapArgoCDApplicationManifestDetails(application, manifest, sensitiveValueArray);

            ExternalLinkResource? webUiLink = null;
            // The external link is added only when the gateway has a web UI address; otherwise
            // ExternalLink stays null.
            if (gateway.WebUIUri != null)
            {
                var argoCdUrlBuilder = new ArgoCDInstanceLinks(gateway.WebUIUri);
                webUiLink = new ExternalLinkResource("View in Argo CD", argoCdUrlBuilder.ApplicationDetails(application.Name, application.KubernetesNamespace.Value));
            }

            return new KubernetesLiveStatusDetailedResource(
                application.Name.ToKubernetesResourceName(),
                "Application",
                KubernetesResourceStatusMapper.MapHealthStatus(new HealthStatus(ArgoCDStatusMapper.MapArgoCDApplicationHealthStatus(application.HealthStatusCode), ""),
                    now,
                    application.LastModified.ToInstant()),
                application.ArgoCDGatewayId.ToResourceSourceId(),
                ResourceSourceType.ArgoCDInstance,
                application.LastModified.ToInstant(),
                Array.Empty<KubernetesLiveStatusDetailedResource>(),
                new DesiredResourceId(application.Uid),
                null)
            {
                // The Argo CD sync code is mapped to a sync status, but the health and sync
                // messages are set to null, and the health itself is wrapped with an empty
                // message.
                SyncStatus = ArgoCDStatusMapper.MapArgoCDApplicationSyncStatus(application.SyncStatusCode).ToKubernetesResourceSyncStatus(),
                Namespace = application.KubernetesNamespace,
                ManifestSummary = manifestSummaryResource,
                ExternalLink = webUiLink,
                HealthStatusMessage = null,
                SyncStatusMessage = null
            };
        }

        /// <summary>
        /// Parses the raw manifest once, then picks the summary shape from the parsed kind: a Pod
        /// gets container names, and every other kind gets the plain summary.
        /// </summary>
        private static ManifestSummaryResource? MapManifest(ManifestWithSensitiveValues? rawManifest, SensitiveStringArray sensitiveValueArray)
        {
            if (rawManifest == null)
            {
                return null;
            }

            var (resourceDetails, rootNode) = ManifestParser.ParseManifest(rawManifest);

            if (resourceDetails.Kind == PodKind)
            {
                return MapPodManifestDetails(resourceDetails, rootNode, sensitiveValueArray);
            }

            return MapManifestDetails(resourceDetails, rootNode, sensitiveValueArray);
        }
        
        /// <summary>
        /// RedactLastApplied changes rootNode in place before any value is read. The metadata node
        /// is required, while labels and annotations are optional and fall back to empty
        /// dictionaries.
        /// </summary>
        private static ManifestSummaryResource MapManifestDetails(KubernetesResourceDetails resourceDetails, YamlMappingNode rootNode, SensitiveStringArray sensitiveValueArray)
        {
            ManifestObfuscation.RedactLastApplied(rootNode);

            var metadataNode = rootNode.GetChildNode<YamlMappingNode>(MetadataKey);

            var labelsNode = metadataNode.GetChildNodeIfExists<YamlMappingNode>(LabelsKey);
            // Keys and values are the ToString text of the YAML nodes, so nested mappings under a
            // label are flattened to their string form.
            var labels = labelsNode?.Children.ToDictionary(pair => pair.Key.ToString(), pair => pair.Value.ToString()) ?? new Dictionary<string, string>();

            var annotationsNode = metadataNode.GetChildNodeIfExists<YamlMappingNode>(AnnotationsKey);
            var annotations = annotationsNode?.Children.ToDictionary(pair => pair.Key.ToString(), pair => pair.Value.ToString()) ?? new Dictionary<string, string>();

            // The creation timestamp must exist and parse as a DateTimeOffset; otherwise
            // DateTimeOffset.Parse throws and the whole mapping fails.
            var creationTimestamp = DateTimeOffset.Parse(metadataNode.GetChildScalarValue(CreationTimestampKey));

            return new ManifestSummaryResource(resourceDetails.Kind,
                RedactSecretsFromDetails(labels, sensitiveValueArray),
                RedactSecretsFromDetails(annotations, sensitiveValueArray),
                creationTimestamp);
        }

        /// <summary>
        /// Reuses the plain summary so that its labels and annotations are already redacted, then
        /// adds container names in manifest order. Every entry under spec.containers must be a
        /// mapping, or Cast throws.
        /// </summary>
        private static PodManifestSummaryResource MapPodManifestDetails(KubernetesResourceDetails resourceDetails, YamlMappingNode rootNode, SensitiveStringArray sensitiveValueArray)
        {
            // Manually map manifest
            var manifestSummary = MapManifestDetails(resourceDetails, rootNode, sensitiveValueArray);

            // Get containers from within the spec property
            var containers = rootNode.GetChildNode<YamlMappingNode>(PodManifestSpecKey)
                .GetChildNode<YamlSequenceNode>(PodManifestContainersKey)
                .Children.Cast<YamlMappingNode>()
                .Select(node => node.GetChildScalarValue(PodManifestContainerNameKey))
                .ToList();

            return new PodManifestSummaryResource(resourceDetails.Kind,
                manifestSummary.Labels,
                manifestSummary.Annotations,
                manifestSummary.CreationTimestamp,
                containers);
        }
        
        /// <summary>
        /// Argo CD applications always have a manifest, so no null check is made before parsing.
        /// </summary>
        private static ArgoCDApplicationManifestSummaryResource MapArgoCDApplicationManifestDetails(ArgoCDApplication application, ManifestWithSensitiveValues rawManifest, SensitiveStringArray sensitiveValueArray)
        {
            var (resourceDetails, rootNode) = ManifestParser.ParseManifest(rawManifest);
            var manifestSummary = MapManifestDetails(resourceDetails, rootNode, sensitiveValueArray);

            // Only sources with a SyncRevision are kept. For example, two sources where only one
            // has a revision give a single entry, flagged as Helm when its SourceType is Helm.
            var sourceSyncDetails = application.ApplicationSources
                .Where(src => src.SyncRevision != null)
                .Select(src => new ArgoCDApplicationSourceSyncDetailResource(src.SyncRevision!, src.RepositoryUrl.ToString(), src.Name, src.SourceType == SourceType.Helm))
                .ToList();
            
            return new ArgoCDApplicationManifestSummaryResource(resourceDetails.Kind,
                manifestSummary.Labels,
                manifestSummary.Annotations,
                manifestSummary.CreationTimestamp,
                sourceSyncDetails);
        }

        /// <summary>
        /// Sets the sync status to <see cref="SyncStatusCode.Unknown"/> for the given resource and all of its children.
        /// </summary>
        internal static void OverrideSyncStatusToUnknown(KubernetesLiveStatusDetailedResource resource)
        {
            // Only nodes that already carry a sync status are overwritten, so a null status stays
            // null. The message is cleared so that no earlier text stays next to Unknown.
            if (resource.SyncStatus != null)
            {
                resource.SyncStatus = SyncStatusCode.Unknown.ToKubernetesResourceSyncStatus();
                resource.SyncStatusMessage = null;
            }

            // Recurses into every child, so the whole subtree below the given node is updated.
            foreach (var child in resource.Children)
            {
                OverrideSyncStatusToUnknown(child);
            }
        }

        /// <summary>
        /// Changes the given dictionary in place and returns that same instance. With no sensitive
        /// values it returns at once and the masker is never built.
        /// </summary>
        static Dictionary<string, string> RedactSecretsFromDetails(Dictionary<string, string> target, SensitiveStringArray sensitiveValueArray)
        {
            if (sensitiveValueArray.Value.Length == 0)
            {
                return target;
            }

            var maskedValue = string.Empty;

            // The masker reports its output through the callback, which writes the masked text
            // into the local maskedValue.
            var sensitiveValueMasker = new SensitiveValueMasker(s => maskedValue = s, sensitiveValueArray.Value, null);
            
            foreach (var (key, value) in target)
            {
                // Each value is masked in turn, and the text the callback captured is written back
                // under the same key.
                sensitiveValueMasker.SafeSanitize(value, null);
                target[key] = maskedValue;
            }

            return target;
        }
    }
}
