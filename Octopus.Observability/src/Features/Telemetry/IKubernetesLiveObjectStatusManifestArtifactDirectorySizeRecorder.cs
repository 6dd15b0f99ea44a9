/*
 * Reports the total size in bytes of the manifest artifact directory.
 */
namespace Octopus.Observability.Features.Telemetry;

public interface IKubernetesLiveObjectStatusManifestArtifactDirectorySizeRecorder
{
    ulong GetDirectorySizeInBytes();
}
