/*
 * Implemented by whatever can give the key its manifest is stored under.
 */
namespace Octopus.Core.Features.Kubernetes;

public interface IHaveKubernetesManifest
{
    ManifestAttachmentKey GetManifestAttachmentKey();
}
