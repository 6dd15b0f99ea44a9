/*
 * Returns a monitored Kubernetes resource's manifest for live status, with sensitive values
 * masked. Handle checks view access, then resolves the requested id either as a present root
 * resource or as a child resource reached through its root parent. It then loads the live manifest
 * and the deployment's sensitive values. For root resources it also loads the desired manifest and
 * a stored JSON patch. The patch is reversed against the live manifest to build a diff, in which
 * sensitive values are first replaced by SHA-256 hashes recorded in the instance-wide hash set and
 * then masked again by hash.
 */
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Octopus.Core.Features.Kubernetes.Diffing;
using Octopus.Core.Features.Kubernetes.Patching;
using Octopus.Core.Model.Exceptions;
using Octopus.Core.Model.Kubernetes;
using Octopus.Core.Persistence;
using Octopus.Core.Security.Permissions;
using Octopus.Core.Security.Restrictions.ModelRestrictionMap.Observability;
using Octopus.Server.Extensibility.Mediator;
using Octopus.Observability.MessageContracts.Features.Kubernetes;
using Octopus.Observability.Models;
using Octopus.Observability.Persistence.Repositories;
using Octopus.Server.MessageContracts;
using Octopus.Server.MessageContracts.Features.Kubernetes;
using Octopus.Server.MessageContracts.Features.Projects.Releases.Deployments;
using Octopus.Shared.Diagnostics;
using Octopus.Shared.Security.Masking;
using Octopus.Shared.Utilities;
using Serilog;
using Octopus.Core.Features.Kubernetes;

namespace Octopus.Observability.Features.LiveStatus;

public class GetLiveResourceManifestBffRequestHandler : IHandleRequest<GetLiveResourceManifestBffRequest, GetLiveResourceManifestBffResponse>
{
    readonly IDesiredResourceRepository desiredResourceRepository;
    readonly IAppliedKubernetesMonitoredResourceRepository appliedKubernetesMonitoredResourceRepository;
    readonly IChildKubernetesMonitoredResourceRepository childKubernetesMonitoredResourceRepository;
    readonly IApplicationInstanceRepository applicationInstanceRepository;
    readonly IReadOnlyDocumentStore<KubernetesExecutionSensitiveValues, KubernetesExecutionSensitiveValuesId> sensitiveValuesDocumentStore;
    readonly IManifestRepository manifestRepository;
    readonly IJsonPatchRepository jsonPatchRepository;
    readonly IAccessChecker<ViewLiveStatusRequest> accessChecker;
    readonly ILogger logger;

    /// <summary>
    /// Used as a set of Base64 SHA-256 hashes of every value masked by
    /// MaskSensitiveValueAndStoreHash, and the byte value is ignored. Nothing in this class removes
    /// entries, so hashes gathered in one request stay for later requests on the same instance, and
    /// the concurrent type lets overlapping requests add to it.
    /// </summary>
    private readonly ConcurrentDictionary<string, byte> sensitiveValuesHashes;

    public GetLiveResourceManifestBffRequestHandler(IAppliedKubernetesMonitoredResourceRepository appliedKubernetesMonitoredResourceRepository, IChildKubernetesMonitoredResourceRepository childKubernetesMonitoredResourceRepository,IApplicationInstanceRepository applicationInstanceRepository, IManifestRepository manifestRepository, IJsonPatchRepository jsonPatchRepository, IDesiredResourceRepository desiredResourceRepository, IReadOnlyDocumentStore<KubernetesExecutionSensitiveValues, KubernetesExecutionSensitiveValuesId> sensitiveValuesDocumentStore, IAccessChecker<ViewLiveStatusRequest> accessChecker, ILogger logger)
    {
        this.desiredResourceRepository = desiredResourceRepository;
        this.appliedKubernetesMonitoredResourceRepository = appliedKubernetesMonitoredResourceRepository;
        this.childKubernetesMonitoredResourceRepository = childKubernetesMonitoredResourceRepository;
        this.applicationInstanceRepository = applicationInstanceRepository;
        this.sensitiveValuesDocumentStore = sensitiveValuesDocumentStore;
        this.manifestRepository = manifestRepository;
        this.jsonPatchRepository = jsonPatchRepository;
        this.accessChecker = accessChecker;
        this.logger = logger;

        sensitiveValuesHashes = new ConcurrentDictionary<string, byte>();
    }

    public async Task<GetLiveResourceManifestBffResponse> Handle(GetLiveResourceManifestBffRequest request, CancellationToken cancellationToken)
    {
        // The access check runs before any repository read.
        accessChecker.AssertCanView(new ViewLiveStatusRequest(request.SpaceId, request.ProjectId, request.EnvironmentId, request.TenantId));

        var (liveManifestReferenceKey, desiredManifestReferenceKey, deploymentId, presentResourceJsonPatchAttachmentKey) = await GetResourceInformation(request, cancellationToken);
        // These are the sensitive values of the deployment behind the desired resource, and both
        // the live manifest and the desired manifest are masked with them.
        var sensitiveValues = await sensitiveValuesDocumentStore.GetSensitiveValues(deploymentId, cancellationToken);

        var liveManifestWithSensitiveValues = await manifestRepository.TryGetManifest(liveManifestReferenceKey, cancellationToken);
        if (liveManifestWithSensitiveValues == null)
        {
            // The live manifest is required, while a missing desired manifest or diff only leaves
            // those parts out of the response.
            throw new EntityNotFoundException($"Could not find Kubernetes manifest content for '{request.DesiredOrKubernetesMonitoredResourceId}'");
        }

        LiveResourceDiff? diffResponse = null;
        // Only a present root resource supplies a patch key; child resources return null here, so
        // they never get a diff.
        if (presentResourceJsonPatchAttachmentKey != null )
        {
            // This step is passed the unmasked live manifest because the patch must apply to real
            // content; masking happens inside GetSanitizedDiff.
            var diffResult = await GetSanitizedDiff(presentResourceJsonPatchAttachmentKey, liveManifestWithSensitiveValues, sensitiveValues, cancellationToken);
            if (diffResult != null)
            {
                diffResponse = new LiveResourceDiff(diffResult.Value.Left, diffResult.Value.Right, diffResult.Value.DiffResponse);
            }
        }

        // The live manifest goes through the default masker, unlike the diff sides, which use hash
        // masking.
        var liveManifest = ManifestObfuscation.Obfuscate(liveManifestWithSensitiveValues, sensitiveValues.SensitiveValues);
        // The desired key is null for child resources, so no fetch is made and the response built
        // below has no DesiredManifest.
        var desiredManifestWithSensitiveValues = desiredManifestReferenceKey == null ? null : await manifestRepository.TryGetManifest(desiredManifestReferenceKey, cancellationToken);
        if (desiredManifestWithSensitiveValues != null)
        {
            return new GetLiveResourceManifestBffResponse(liveManifest)
            {
                DesiredManifest = ManifestObfuscation.Obfuscate(desiredManifestWithSensitiveValues, sensitiveValues.SensitiveValues),
                Diff = diffResponse
            };
        }

        return new GetLiveResourceManifestBffResponse(liveManifest)
        {
            Diff = diffResponse
        };
    }

    private async Task<(string liveManifestReferenceKey, string? desiredManifestReferenceKey, DeploymentId deploymentId, string? presentResourceJsonPatchAttachmentKey)> GetResourceInformation(GetLiveResourceManifestBffRequest request, CancellationToken cancellationToken)
    {
        var applicationInstance = await applicationInstanceRepository.Get(request.SpaceId, request.ProjectId, request.EnvironmentId,  request.TenantId, cancellationToken);

        // The requested id is first read as a desired resource id to look up an applied root
        // resource.
        var rootParentResource = await appliedKubernetesMonitoredResourceRepository.TryGet(applicationInstance.Id, request.MachineId, request.DesiredOrKubernetesMonitoredResourceId.ToDesiredResourceId(),  cancellationToken);
        switch (rootParentResource)
        {
            // For a present root, the live manifest and patch keys come from the monitored
            // resource, and the desired manifest key and deployment come from its desired
            // resource.
            case PresentKubernetesMonitoredResource:
                {
                    var desiredResource = await desiredResourceRepository.Get(rootParentResource.DesiredResourceId, cancellationToken);

                    var desiredResourceManifestAttachmentKey = desiredResource.GetAttachmentReference().Key;
                    var presentResourceManifestAttachmentKey = ((PresentKubernetesMonitoredResource)rootParentResource).GetManifestAttachmentReference().Key;
                    var presentResourceJsonPatchAttachmentKey = ((PresentKubernetesMonitoredResource)rootParentResource).GetJsonPatchAttachmentReference().Key;
                    return (presentResourceManifestAttachmentKey, desiredResourceManifestAttachmentKey, desiredResource.DeploymentId, presentResourceJsonPatchAttachmentKey);
                }
            // Null means the id is not a root resource, so it is read again as a child monitored
            // resource id.
            case null:
                {
                    var childResource = await childKubernetesMonitoredResourceRepository.TryGet(applicationInstance.Id, request.MachineId, request.DesiredOrKubernetesMonitoredResourceId.ToKubernetesMonitoredResourceId(), cancellationToken);
                    if (childResource == null) throw new EntityNotFoundException("Unable to load Kubernetes Monitored Resource information");

                    // A child has no desired resource of its own, so its deployment is taken from
                    // the root parent's desired resource.
                    var parentResource = await appliedKubernetesMonitoredResourceRepository.TryGetPresentResource(applicationInstance.Id, request.MachineId, childResource.RootParentResourceId,  cancellationToken);
                    if (parentResource == null) throw new EntityNotFoundException("Unable to load Root Parent Resource information.");

                    var childResourceManifestAttachmentKey = childResource.GetAttachmentReference().Key;
                    var desiredParentResource = await desiredResourceRepository.Get(parentResource.DesiredResourceId, cancellationToken);
                    return (childResourceManifestAttachmentKey, null, desiredParentResource.DeploymentId, null);
                }
            // Any other non-null kind of applied resource is reported as not found.
            default:
                throw new EntityNotFoundException("No Kubernetes Monitored Resource information found");
        }
    }

    private async Task<(string Left, string Right, string DiffResponse)?> GetSanitizedDiff(string presentResourceJsonPatchAttachmentKey, KubernetesTinyTypes.ManifestWithSensitiveValues liveManifestWithSensitiveValues, KubernetesDeploymentSensitiveValues sensitiveValues, CancellationToken cancellationToken)
    {
        // A missing stored patch means no diff, not an error.
        var patchJson = await jsonPatchRepository.TryGetJsonPatch(presentResourceJsonPatchAttachmentKey, cancellationToken);
        if (patchJson == null) return null;
        KubernetesTinyTypes.ManifestWithSensitiveValues fromManifest;
        KubernetesTinyTypes.ManifestWithSensitiveValues toManifest;
        // Reversing the patch against the live manifest yields the two manifests to compare. Any
        // exception is logged and the diff is dropped, so a bad patch does not fail the whole
        // request.
        try
        {
            (fromManifest, toManifest) = PatchApplicator.ApplyReverseJsonPatch(liveManifestWithSensitiveValues, patchJson);
        }
        catch (Exception ex)
        {
            logger.Error(ex, "Failed to apply patch to live manifest");
            return null;
        }
        // Each sensitive value is replaced by its hash, so equal secrets on both sides give equal
        // text and make no diff line, while a changed secret shows up as differing hashes.
        var obfuscatedLeft = ManifestObfuscation.Obfuscate(fromManifest, sensitiveValues.SensitiveValues, masker: new CustomStringMasker(MaskSensitiveValueAndStoreHash));
        var obfuscatedRight = ManifestObfuscation.Obfuscate(toManifest, sensitiveValues.SensitiveValues, masker: new CustomStringMasker(MaskSensitiveValueAndStoreHash));
        // When diff generation returns null, both sides are dropped too and the response carries
        // no Diff.
        var sanitizedDiff = GetSafeUnifiedDiff(obfuscatedLeft, obfuscatedRight);
        if (sanitizedDiff == null) return null;
        // Sides are sanitised after hashing so that the hash strings themselves are masked in the
        // text returned.
        var sanitizedLeft = SanitizeWithHashedSensitiveValues(obfuscatedLeft);
        var sanitizedRight = SanitizeWithHashedSensitiveValues(obfuscatedRight);
        return (sanitizedLeft, sanitizedRight, sanitizedDiff);
    }
    
    /// <summary>
    /// For example, any input gives a 32-byte SHA-256 digest, which Base64 renders as a
    /// 44-character string. TryAdd leaves an existing entry unchanged, so repeated values are
    /// stored once.
    /// </summary>
    private string MaskSensitiveValueAndStoreHash(string value)
    {
        var originalValueAsBytes = System.Text.Encoding.UTF8.GetBytes(value);
        var hashedValue = System.Security.Cryptography.SHA256.HashData(originalValueAsBytes);
        var hashedString = Convert.ToBase64String(hashedValue);

        sensitiveValuesHashes.TryAdd(hashedString, 1);

        return hashedString;
    }

    /// <summary>
    /// SensitiveValueMasker is given a snapshot of the hash set taken by ToArray, so hashes added
    /// later are not masked by this call.
    /// </summary>
    private string SanitizeWithHashedSensitiveValues(string value)
    {
        var maskedValue = string.Empty;
        // The masked text arrives only through this callback, which overwrites maskedValue.
        var sensitiveValueMasker = new SensitiveValueMasker(maskingOutput =>
        {
            maskedValue = maskingOutput;
        }, sensitiveValuesHashes.Keys.ToArray());

        sensitiveValueMasker.SafeSanitize(value);
        // Flush comes after SafeSanitize so the masker has delivered its output before maskedValue
        // is returned.
        sensitiveValueMasker.Flush();

        return maskedValue;
    }

    private string? GetSafeUnifiedDiff(string fromManifest, string toManifest)
    {
        // The diff uses three lines of context and the labels a.txt and b.txt, and null inputs are
        // compared as empty text.
        var diffResult = UnifiedDiffGenerator.Generate(fromManifest ?? string.Empty, toManifest ?? string.Empty, 3, "a.txt", "b.txt");
        // The diff is masked by hash, as both sides are, so hashes do not leak through the diff
        // lines.
        return diffResult == null ? null : SanitizeWithHashedSensitiveValues(diffResult);
    }
}
