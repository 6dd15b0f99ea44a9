/*
 * Answers a request for a monitored Kubernetes resource's manifest by checking view permission,
 * working out which stored live manifest, desired manifest, deployment and JSON patch apply, then
 * loading them and masking the deployment's sensitive values. For a present applied resource it
 * also rebuilds the earlier object by reverse-applying the stored patch and returns both versions
 * with a unified diff. Child resources get only their live manifest, masked with the sensitive
 * values of their root parent's deployment. Inside the diff, each sensitive value becomes a Base64
 * SHA-256 hash kept in a shared set, and a second pass masks those hashes in the diff and both
 * manifests.
 */
using System;
using System.Collections.Concurrent;
using System.Linq;
using Octopus.Core.Features.Kubernetes;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Security.Cryptography;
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
using Octopus.TinyTypes;
using Serilog;

namespace Octopus.Observability.Features.LiveStatus;

public class GetResourceManifestRequestHandler : IHandleRequest<GetResourceManifestRequest, GetResourceManifestResponse>
{
    readonly IDesiredResourceRepository desiredResourceRepository;
    readonly IAppliedKubernetesMonitoredResourceRepository appliedKubernetesMonitoredResourceRepository;
    readonly IChildKubernetesMonitoredResourceRepository childKubernetesMonitoredResourceRepository;
    readonly IApplicationInstanceRepository applicationInstanceRepository;
    readonly IReadOnlyDocumentStore<KubernetesExecutionSensitiveValues, KubernetesExecutionSensitiveValuesId> sensitiveValuesDocumentStore;
    readonly IManifestRepository manifestRepository;
    readonly IAttachmentStoreManifestRepository attachmentStoreManifestRepository;
    readonly IJsonPatchRepository jsonPatchRepository;
    readonly IAccessChecker<ViewLiveStatusRequest> accessChecker;
    readonly ILogger logger;
    /// <summary>
    /// Base64 hashes produced while masking diffs; only the keys are used. Nothing in this class
    /// removes entries, so the set keeps the hashes from every request this instance handles.
    /// </summary>
    readonly ConcurrentDictionary<string, byte> sensitiveValuesHashes;

    public GetResourceManifestRequestHandler(
        IAppliedKubernetesMonitoredResourceRepository appliedKubernetesMonitoredResourceRepository,
        IChildKubernetesMonitoredResourceRepository childKubernetesMonitoredResourceRepository,
        IApplicationInstanceRepository applicationInstanceRepository,
        IManifestRepository manifestRepository,
        IAttachmentStoreManifestRepository attachmentStoreManifestRepository,
        IJsonPatchRepository jsonPatchRepository,
        IDesiredResourceRepository desiredResourceRepository,
        IReadOnlyDocumentStore<KubernetesExecutionSensitiveValues, KubernetesExecutionSensitiveValuesId> sensitiveValuesDocumentStore,
        IAccessChecker<ViewLiveStatusRequest> accessChecker,
        ILogger logger)
    {
        this.desiredResourceRepository = desiredResourceRepository;
        this.appliedKubernetesMonitoredResourceRepository = appliedKubernetesMonitoredResourceRepository;
        this.childKubernetesMonitoredResourceRepository = childKubernetesMonitoredResourceRepository;
        this.applicationInstanceRepository = applicationInstanceRepository;
        this.sensitiveValuesDocumentStore = sensitiveValuesDocumentStore;
        this.manifestRepository = manifestRepository;
        this.attachmentStoreManifestRepository = attachmentStoreManifestRepository;
        this.jsonPatchRepository = jsonPatchRepository;
        this.accessChecker = accessChecker;
        this.logger = logger;
        sensitiveValuesHashes = new ConcurrentDictionary<string, byte>();
    }

    public async Task<GetResourceManifestResponse> Handle(GetResourceManifestRequest request, CancellationToken cancellationToken)
    {
        // The access check comes before any repository call and is scoped to the request's space,
        // project, environment and tenant.
        accessChecker.AssertCanView(new ViewLiveStatusRequest(request.SpaceId, request.ProjectId, request.EnvironmentId, request.TenantId));

        var (liveManifestReferenceKey, desiredManifest, deploymentId, presentResourceJsonPatchAttachmentKey) =
            await GetResourceInformation(request, cancellationToken);
        // The deployment comes from GetResourceInformation, so for a child resource these are the
        // root parent deployment's sensitive values.
        var sensitiveValues = await sensitiveValuesDocumentStore.GetSensitiveValues(deploymentId, cancellationToken);
        var liveManifestWithSensitiveValues = await manifestRepository.TryGetManifest(liveManifestReferenceKey, cancellationToken);
        // A missing live manifest fails the request, while a missing desired manifest or patch
        // only leaves those parts out of the response.
        if (liveManifestWithSensitiveValues is null)
        {
            throw new EntityNotFoundException($"Could not find Kubernetes manifest content for '{request.DesiredOrKubernetesMonitoredResourceId}'");
        }

        LiveResourceDiff? diffResponse = null;
        // Only a present applied resource yields a patch key, so child resources never get a diff.
        if (presentResourceJsonPatchAttachmentKey != null)
        {
            var unifiedDiff = await GetSanitizedDiff(presentResourceJsonPatchAttachmentKey, liveManifestWithSensitiveValues, sensitiveValues, cancellationToken);
            if (unifiedDiff is not null)
            {
                diffResponse = new(unifiedDiff.Value.SanitizedLiveManifest, unifiedDiff.Value.SanitizedDesiredManifest, unifiedDiff.Value.Diff);
            }
        }

        // The live manifest uses the default masking, separate from the hash-based masking used to
        // build the diff.
        var liveManifest = ManifestObfuscation.Obfuscate(liveManifestWithSensitiveValues, sensitiveValues.SensitiveValues);

        ManifestWithSensitiveValues? desiredManifestWithSensitiveValues = desiredManifest is not null
                ? await attachmentStoreManifestRepository.TryGetManifest(desiredManifest, cancellationToken)
                : null;
        // The desired manifest is returned only when its key exists and the attachment store finds
        // it.
        if (desiredManifestWithSensitiveValues is not null)
        {
            return new GetResourceManifestResponse(liveManifest)
            {
                DesiredManifest = ManifestObfuscation.Obfuscate(desiredManifestWithSensitiveValues, sensitiveValues.SensitiveValues),
                Diff = diffResponse
            };
        }

        return new GetResourceManifestResponse(liveManifest) { Diff = diffResponse };
    }

    /// <summary>
    /// The request id is first read as a desired resource id and only read as a child monitored
    /// resource id when no applied resource matches it. The tuple holds the live manifest key, the
    /// optional desired manifest key, the deployment and the optional patch key.
    /// </summary>
    async Task<(ManifestAttachmentKey liveManifest, ManifestAttachmentKey? desiredManifest, DeploymentId deploymentId, JsonPatchAttachmentKey? presentResourceJsonPatch)>
        GetResourceInformation(GetResourceManifestRequest request, CancellationToken cancellationToken)
    {
        var applicationInstance = await applicationInstanceRepository.Get(
            request.SpaceId,
            request.ProjectId,
            request.EnvironmentId,
            request.TenantId,
            cancellationToken);

        var appliedKubernetesMonitoredResource = await appliedKubernetesMonitoredResourceRepository.TryGet(
            applicationInstance.Id,
            request.MachineId,
            request.DesiredOrKubernetesMonitoredResourceId.ToDesiredResourceId(),
            cancellationToken);

        if (appliedKubernetesMonitoredResource is PresentKubernetesMonitoredResource present)
        {
            var desiredResource = await desiredResourceRepository.Get(appliedKubernetesMonitoredResource.DesiredResourceId, cancellationToken);
            return (present.GetManifestAttachmentKey(), desiredResource.GetManifestAttachmentKey(), desiredResource.DeploymentId, present.GetJsonPatchAttachmentKey());
        }

        // An applied resource that exists but is not present is reported as not found, with no
        // fallback to the child lookup.
        if (appliedKubernetesMonitoredResource is not null)
        {
            throw new EntityNotFoundException("No Kubernetes Monitored Resource information found");
        }

        // No applied resource matched, so the same id is read as a child monitored resource.
        var childResource = await childKubernetesMonitoredResourceRepository.TryGet(
            applicationInstance.Id,
            request.MachineId,
            request.DesiredOrKubernetesMonitoredResourceId.ToKubernetesMonitoredResourceId(),
            cancellationToken);

        if (childResource == null)
        {
            throw new EntityNotFoundException("Unable to load Kubernetes Monitored Resource information");
        }

        // The child's deployment is taken from its root parent, which must be a present applied
        // resource.
        appliedKubernetesMonitoredResource = await appliedKubernetesMonitoredResourceRepository.TryGetPresentResource(
                applicationInstance.Id,
                request.MachineId,
                childResource.RootParentResourceId,
                cancellationToken);

        if (appliedKubernetesMonitoredResource is null)
        {
            throw new EntityNotFoundException("Unable to load Root Parent Resource information.");
        }

        var rootDesiredResource = await desiredResourceRepository.Get(appliedKubernetesMonitoredResource.DesiredResourceId, cancellationToken);
        // Child resources carry no desired manifest and no patch key, so Handle returns no diff
        // for them.
        return (childResource.GetManifestAttachmentKey(),
            null,
            rootDesiredResource.DeploymentId,
            null);
    }

    async Task<(string SanitizedLiveManifest, string SanitizedDesiredManifest, string Diff)?> GetSanitizedDiff(
        JsonPatchAttachmentKey jsonPatchAttachmentKey,
        ManifestWithSensitiveValues liveManifestWithSensitiveValues,
        KubernetesDeploymentSensitiveValues sensitiveValues,
        CancellationToken cancellationToken)
    {
        // A missing patch gives null, and Handle then builds the response without a diff.
        var jsonPatchWithSensitiveValues = await jsonPatchRepository.TryGetJsonPatch(jsonPatchAttachmentKey, cancellationToken);
        if (jsonPatchWithSensitiveValues is null)
        {
            return null;
        }

        // Reversing the patch yields the live object (newObject) and the earlier object
        // (oldObject). Any failure is logged and turned into null, so a bad patch drops the diff
        // instead of failing the request.
        ManifestWithSensitiveValues newObject, oldObject;
        try
        {
            (newObject, oldObject) = PatchApplicator
                .ApplyReverseJsonPatch(liveManifestWithSensitiveValues, jsonPatchWithSensitiveValues);
        }
        catch (Exception e)
        {
            logger.Error(e, "Failed to apply patch to live manifest");
            return null;
        }

        // The custom masker swaps each sensitive value for its hash and records it. Both sides are
        // masked before the diff so the hash set already covers both when sanitizing starts.
        var newObjectYaml = ManifestObfuscation.Obfuscate(newObject, sensitiveValues.SensitiveValues, null, new CustomStringMasker(MaskSensitiveValueAndStoreHash));
        var oldObjectYaml = ManifestObfuscation.Obfuscate(oldObject, sensitiveValues.SensitiveValues, null, new CustomStringMasker(MaskSensitiveValueAndStoreHash));
        // The diff runs from the live object's YAML to the earlier object's YAML.
        var diff = GetSafeUnifiedDiff(newObjectYaml, oldObjectYaml);
        if (diff is null)
        {
            return null;
        }

        // The second pass masks any recorded hash text, so neither raw values nor their hashes
        // appear in the output.
        var newObjectYamlSanitized = SanitizeWithHashedSensitiveValues(newObjectYaml);
        var oldObjectYamlSanitized = SanitizeWithHashedSensitiveValues(oldObjectYaml);

        // The sanitized live object becomes SanitizedLiveManifest and the sanitized earlier object
        // becomes SanitizedDesiredManifest.
        return (newObjectYamlSanitized, oldObjectYamlSanitized, diff);
    }

    /// <summary>
    /// The hash is deterministic, so one secret gives the same hash on both sides and stays off the
    /// diff, while a changed secret shows up as a changed line. TryAdd ignores a hash that is
    /// already present.
    /// </summary>
    string MaskSensitiveValueAndStoreHash(string value)
    {
        var hash = Convert.ToBase64String(SHA256.HashData(Encoding.UTF8.GetBytes(value)));
        sensitiveValuesHashes.TryAdd(hash, 1);
        return hash;
    }

    string SanitizeWithHashedSensitiveValues(string value)
    {
        var maskedValue = string.Empty;
        // The masker is built from every hash recorded so far, including those from earlier
        // requests, and reports its output through the callback that assigns maskedValue.
        var masker = new SensitiveValueMasker(maskingOutput => maskedValue = maskingOutput , sensitiveValuesHashes.Keys.ToArray());
        masker.SafeSanitize(value);
        // Flush makes the masker emit pending output into maskedValue before it is returned.
        masker.Flush();
        return maskedValue;
    }

    string? GetSafeUnifiedDiff(string fromManifest, string toManifest)
    {
        // Null inputs become empty strings. The diff keeps three lines of context and labels the
        // sides "a.txt" and "b.txt", and a non-null result is sanitized before it is returned.
        var diff = UnifiedDiffGenerator.Generate(fromManifest ?? string.Empty, toManifest ?? string.Empty, 3, "a.txt", "b.txt");
        return diff is not null
            ? SanitizeWithHashedSensitiveValues(diff)
            : null;
    }
}
