/*
 * Adds no members; names the manifest repository that the attachment store implements.
 */
namespace Octopus.Core.Features.Kubernetes;

public interface IAttachmentStoreManifestRepository : IManifestRepository
{
}
