/*
 * Pairs a sync status code with a message, both fixed at construction, and may carry a JSON patch
 * with sensitive values.
 */
using System.ComponentModel.DataAnnotations;
using Octopus.Server.MessageContracts.Attributes;
using Octopus.Server.MessageContracts.Features.Kubernetes.KubernetesTinyTypes;

namespace Octopus.Observability.MessageContracts.Features.Kubernetes;

public class ResourceSyncStatusResource
{
    public ResourceSyncStatusResource(SyncStatusCodeResource code, string message)
    {
        Code = code;
        Message = message;
    }

    [Required] public SyncStatusCodeResource Code { get; private set; }

    [Required] public string Message { get; private set; }

    /// <summary>
    /// Publicly settable and not in the constructor, so it is null unless assigned.
    /// </summary>
    [Optional] public JsonPatchWithSensitiveValues? JsonPatch { get; set; }
}
