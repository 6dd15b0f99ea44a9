/*
 * Returns the live manifest, desired manifest and a diff between manifest states for a monitored
 * Kubernetes resource, with sensitive values masked. Handle checks view access first. It then
 * resolves the attachment keys and deployment id for the requested id, loads the deployment's
 * sensitive values and the stored content, and masks each piece before returning it. For the diff,
 * sensitive values are first replaced with SHA-256 hashes, which are kept in a shared set. The
 * unified diff is built from those hashed manifests, and the hashes themselves are then masked in
 * both manifests and in the diff text.
 */
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Octopus.Core.Features.Kubernetes;
using Octopus.Core.Features.Kubernetes.Diffing;
using Octopus.Core.Features.Kubernetes.Patching;
using Octopus.Core.Model.Exceptions;
using Octopus.Core.Model.Kubernetes;
using Octopus.Core.Persistence;
using Octopus.Core.Security.Permissions;
using Octopus.Core.Security.Restrictions.ModelRestrictionMap.Observability;
using Octopus.Observability.MessageContracts.Features.Kubernetes;
using Octopus.Observability.Models;
using Octopus.Observability.Persistence.Repositories;
using Octopus.Server.Extensibility.Mediator;
using Octopus.Server.MessageContracts.Features.Kubernetes;
using Octopus.Server.MessageContracts.Features.Projects.Releases.Deployments;
using Octopus.Shared.Diagnostics;
using Octopus.Shared.Security.Masking;
using Serilog;
using KubernetesTinyTypes = Octopus.Server.MessageContracts.Features.Kubernetes.KubernetesTinyTypes;

namespace Octopus.Observability.Features.LiveStatus;

public class GetLiveKubernetesResourceManifestRequestV2Handler : IHandleRequest<GetLiveKubernetesResourceManifestRequestV2, GetResourceManifestResponseV2>
{
    readonly IAppliedKubernetesMonitoredResourceRepository appliedKubernetesMonitoredResourceRepository;
    readonly IChildKubernetesMonitoredResourceRepository childKubernetesMonitoredResourceRepository;
    readonly IApplicationInstanceRepository applicationInstanceRepository;
    readonly IManifestRepository manifestRepository;
    readonly IAttachmentStoreManifestRepository attachmentStoreManifestRepository;
    readonly IJsonPatchRepository jsonPatchRepository;
    readonly IKubernetesDesiredResourceRepository desiredResourceRepository;
    readonly IReadOnlyDocumentStore<KubernetesExecutionSensitiveValues, KubernetesExecutionSensitiveValuesId> sensitiveValuesDocumentStore;
    readonly IAccessChecker<ViewLiveStatusRequest> accessChecker;
    readonly ILogger logger;
    /// <summary>
    /// Holds the Base64 SHA-256 hash of each sensitive value masked while building diffs on this
    /// instance; only the keys matter. It is concurrent because entries are added from inside
    /// masking callbacks, and the shown code only ever adds to it.
    /// </summary>
    readonly ConcurrentDictionary<string, byte> sensitiveValuesHashes;

    public GetLiveKubernetesResourceManifestRequestV2Handler(
        IAppliedKubernetesMonitoredResourceRepository appliedKubernetesMonitoredResourceRepository,
        IChildKubernetesMonitoredResourceRepository childKubernetesMonitoredResourceRepository,
        IApplicationInstanceRepository applicationInstanceRepository,
        IManifestRepository manifestRepository,
        IAttachmentStoreManifestRepository attachmentStoreManifestRepository,
        IJsonPatchRepository jsonPatchRepository,
        IKubernetesDesiredResourceRepository desiredResourceRepository,
        IReadOnlyDocumentStore<KubernetesExecutionSensitiveValues, KubernetesExecutionSensitiveValuesId> sensitiveValuesDocumentStore,
        IAccessChecker<ViewLiveStatusRequest> accessChecker,
        ILogger logger)
    {
        this.appliedKubernetesMonitoredResourceRepository = appliedKubernetesMonitoredResourceRepository;
        this.childKubernetesMonitoredResourceRepository = childKubernetesMonitoredResourceRepository;
        this.applicationInstanceRepository = applicationInstanceRepository;
        this.manifestRepository = manifestRepository;
        this.attachmentStoreManifestRepository = attachmentStoreManifestRepository;
        this.jsonPatchRepository = jsonPatchRepository;
        this.desiredResourceRepository = desiredResourceRepository;
        this.sensitiveValuesDocumentStore = sensitiveValuesDocumentStore;
        this.accessChecker = accessChecker;
        this.logger = logger;
        sensitiveValuesHashes = new ConcurrentDictionary<string, byte>();
    }

    public async Task<GetResourceManifestResponseV2> Handle(GetLiveKubernetesResourceManifestRequestV2 request, CancellationToken cancellationToken)
    {
        // The access check runs before any repository read, so a caller without view rights learns
        // nothing about whether the resource exists.
        accessChecker.AssertCanView(new ViewLiveStatusRequest(request.SpaceId, request.ProjectId, request.EnvironmentId, request.TenantId));

        var resolvedKeys = await ResolveResourceKeys(request, cancellationToken);

        // Sensitive values are looked up by the deployment that produced the resource, so masking
        // uses that deployment's values even for child resources.
        var sensitiveValues = await sensitiveValuesDocumentStore.GetSensitiveValues(resolvedKeys.DeploymentId, cancellationToken);

        // A missing live manifest yields a null LiveManifest rather than an error.
        var liveManifestWithSensitiveValues = await manifestRepository.TryGetManifest(resolvedKeys.LiveManifestKey, cancellationToken);
        // Desired manifest and patch keys are null for child resources, so those reads are skipped
        // and the related fields end up null.
        var desiredManifestWithSensitiveValues = resolvedKeys.DesiredManifestKey != null
            ? await attachmentStoreManifestRepository.TryGetManifest(resolvedKeys.DesiredManifestKey, cancellationToken)
            : null;
        var jsonPatchWithSensitiveValues = resolvedKeys.JsonPatchKey != null
            ? await jsonPatchRepository.TryGetJsonPatch(resolvedKeys.JsonPatchKey, cancellationToken)
            : null;

        return new GetResourceManifestResponseV2
        {
            LiveManifest = TryGetObfuscatedManifest(liveManifestWithSensitiveValues, sensitiveValues),
            DesiredManifest = TryGetObfuscatedManifest(desiredManifestWithSensitiveValues, sensitiveValues),
            Diff = TryGetSanitizedDiff(jsonPatchWithSensitiveValues, liveManifestWithSensitiveValues, sensitiveValues)
        };
    }

    /// <summary>
    /// Tries the requested id first as a desired resource id among applied resources. Only when
    /// nothing is found does it treat the id as a monitored resource id among child resources. For
    /// a child, the deployment id comes from the desired resource of its root parent.
    /// </summary>
    async Task<ResolvedResourceKeys> ResolveResourceKeys(GetLiveKubernetesResourceManifestRequestV2 request, CancellationToken cancellationToken)
    {
        var applicationInstance = await applicationInstanceRepository.Get(
            request.SpaceId,
            request.ProjectId,
            request.EnvironmentId,
            request.TenantId,
            cancellationToken);

        // First attempt: assume the root parent has manifests
        var appliedResource = await appliedKubernetesMonitoredResourceRepository.TryGet(
            applicationInstance.Id,
            request.SourceId,
            request.DesiredOrKubernetesMonitoredResourceId.ToDesiredResourceId(),
            cancellationToken);

        // Only a present applied resource has manifests. Its desired resource supplies both the
        // desired manifest key and the deployment id.
        if (appliedResource is PresentKubernetesMonitoredResource presentResource)
        {
            var desiredResource = await desiredResourceRepository.Get(
                applicationInstance.Id,
                presentResource.DesiredResourceId,
                cancellationToken);

            return new ResolvedResourceKeys(
                presentResource.GetManifestAttachmentKey(),
                desiredResource.GetManifestAttachmentKey(),
                presentResource.GetJsonPatchAttachmentKey(),
                desiredResource.DeploymentId,
                presentResource.LastUpdated);
        }

        // An applied resource that exists but is not present stops the lookup here instead of
        // falling through to the child search.
        if (appliedResource != null)
            throw new EntityNotFoundException("No Kubernetes Monitored Resource information found");

        // Second attempt: find the requested resource as a child and get the root parent
        var childResource = await childKubernetesMonitoredResourceRepository.TryGet(
            applicationInstance.Id,
            request.SourceId,
            request.DesiredOrKubernetesMonitoredResourceId.ToKubernetesMonitoredResourceId(),
            cancellationToken);

        if (childResource == null)
            throw new EntityNotFoundException("Unable to load Kubernetes Monitored Resource information");

        // The root parent must also be a present applied resource, because its desired resource is
        // the only source of the deployment id for a child.
        var rootParent = await appliedKubernetesMonitoredResourceRepository.TryGetPresentResource(
            applicationInstance.Id,
            request.SourceId,
            childResource.RootParentResourceId,
            cancellationToken);

        if (rootParent == null)
            throw new EntityNotFoundException("Unable to load Root Parent Resource information.");

        var resourceDesired = await desiredResourceRepository.Get(
            applicationInstance.Id,
            rootParent.DesiredResourceId,
            cancellationToken);

        return new ResolvedResourceKeys(
            childResource.GetManifestAttachmentKey(),
            null, // child resources don't have desired manifests
            null, // child resources don't have json patches
            resourceDesired.DeploymentId,
            childResource.LastUpdated);
    }

    static string TryGetObfuscatedManifest(KubernetesTinyTypes.ManifestWithSensitiveValues manifest, KubernetesDeploymentSensitiveValues sensitiveValues)
    {
        // Null in gives null out, so a missing manifest simply leaves its response field empty.
        return manifest?.Obfuscate(sensitiveValues.SensitiveValues);
    }

    /// <summary>
    /// Applies the JSON patch in reverse to the live manifest to get two manifest states. Sensitive
    /// values are replaced by their hashes, so a changed secret still produces differing text and
    /// shows up in the diff. A diff is only attempted when both a patch and a live manifest exist.
    /// </summary>
    LiveResourceDiffV2 TryGetSanitizedDiff(KubernetesTinyTypes.JsonPatchWithSensitiveValues jsonPatch, KubernetesTinyTypes.ManifestWithSensitiveValues liveManifest, KubernetesDeploymentSensitiveValues sensitiveValues)
    {
        if (jsonPatch == null || liveManifest == null)
            return null;

        (KubernetesTinyTypes.ManifestWithSensitiveValues, KubernetesTinyTypes.ManifestWithSensitiveValues) diffManifests;
        try
        {
            // A patch that cannot be applied is logged and gives a null diff, and the manifests in
            // the response are still returned.
            diffManifests = PatchApplicator.ApplyReverseJsonPatch(liveManifest, jsonPatch);
        }
        catch (Exception ex)
        {
            logger.Error(ex, "Failed to apply patch to live manifest");
            return null;
        }

        // Both sides use the same hashing masker, so equal secrets give equal hashes and unchanged
        // secrets do not appear as diff lines.
        var leftManifest = diffManifests.Item1.Obfuscate(sensitiveValues.SensitiveValues, null, new CustomStringMasker(MaskSensitiveValueAndStoreHash));
        var rightManifest = diffManifests.Item2.Obfuscate(sensitiveValues.SensitiveValues, null, new CustomStringMasker(MaskSensitiveValueAndStoreHash));

        var safeDiff = GetSafeUnifiedDiff(leftManifest, rightManifest);
        if (safeDiff == null)
            return null;

        // The diff text was already sanitized, and here the two manifests get the same treatment
        // so no hash of a secret is returned.
        var sanitizedLeftManifest = SanitizeWithHashedSensitiveValues(leftManifest);
        var sanitizedRightManifest = SanitizeWithHashedSensitiveValues(rightManifest);

        return new LiveResourceDiffV2(sanitizedLeftManifest, sanitizedRightManifest, safeDiff);
    }

    string MaskSensitiveValueAndStoreHash(string value)
    {
        // The value is UTF-8 encoded and hashed with SHA-256. Its Base64 form stands in for the
        // secret and is recorded so it can be masked later.
        var hash = Convert.ToBase64String(SHA256.HashData(Encoding.UTF8.GetBytes(value)));
        sensitiveValuesHashes.TryAdd(hash, 1);
        return hash;
    }

    string SanitizeWithHashedSensitiveValues(string value)
    {
        var maskedValue = string.Empty;
        // The recorded hashes are the values to mask. The callback stores the masker's output, and
        // maskedValue stays empty if the masker never calls it.
        var masker = new SensitiveValueMasker(maskingOutput => maskedValue = maskingOutput, sensitiveValuesHashes.Keys.ToArray(), null);
        masker.SafeSanitize(value, null);
        // Flush is called before reading maskedValue so output the masker still holds is passed to
        // the callback.
        masker.Flush();

        return maskedValue;
    }

    string GetSafeUnifiedDiff(string fromManifest, string toManifest)
    {
        // Null manifests are diffed as empty text, with three lines of context and fixed "a.txt"
        // and "b.txt" file labels.
        var safeDiff = UnifiedDiffGenerator.Generate(fromManifest ?? string.Empty, toManifest ?? string.Empty, 3, "a.txt", "b.txt");
        return safeDiff != null ? SanitizeWithHashedSensitiveValues(safeDiff) : null;
    }

    /// <summary>
    /// LiveManifestKey is always set, while DesiredManifestKey and JsonPatchKey are null when the
    /// resource was found as a child.
    /// </summary>
    record ResolvedResourceKeys(
        ManifestAttachmentKey LiveManifestKey,
        ManifestAttachmentKey? DesiredManifestKey,
        JsonPatchAttachmentKey? JsonPatchKey,
        DeploymentId DeploymentId,
        NodaTime.Instant LastUpdated);
}
