/*
 * Implemented by whatever can give the key its JSON patch is stored under.
 */
namespace Octopus.Core.Features.Kubernetes;

public interface IHaveKubernetesJsonPatch
{
    JsonPatchAttachmentKey GetJsonPatchAttachmentKey();
}
