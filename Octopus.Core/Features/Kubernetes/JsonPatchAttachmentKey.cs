using Octopus.Server.MessageContracts.Features.Kubernetes;

namespace Octopus.Core.Features.Kubernetes;

/// <summary>
/// Where a JSON patch is kept: its path in the attachment store and, for patches kept in the
/// database, its row id.
/// </summary>
public record JsonPatchAttachmentKey(string Key, JsonPatchId? JsonPatchId);
