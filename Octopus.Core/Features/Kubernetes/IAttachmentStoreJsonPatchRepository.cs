/*
 * Adds no members; names the patch repository that the attachment store implements.
 */
namespace Octopus.Core.Features.Kubernetes;

public interface IAttachmentStoreJsonPatchRepository : IJsonPatchRepository
{
}
