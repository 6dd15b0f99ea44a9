/*
 * Persisted record pairing a ManifestId with a manifest that holds sensitive values. DataVersion
 * is the row version set up in KubernetesManifestEntityTypeConfiguration.
 */
using Octopus.Data.Model;
using Octopus.Server.MessageContracts.Features.Kubernetes;
using Octopus.Server.MessageContracts.Features.Kubernetes.KubernetesTinyTypes;

namespace Octopus.Observability.Models
{
    public class KubernetesManifest: IId<ManifestId>, ICanBePersisted
    {
        public KubernetesManifest(ManifestId id, ManifestWithSensitiveValues manifest)
        {
            Id = id;
            Manifest = manifest;
        }
        
        public ManifestId Id { get; private set; }
        public ManifestWithSensitiveValues Manifest { get; private set; }
        /// <summary>
        /// Not set by the constructor; per the entity configuration it is a row version.
        /// </summary>
        public byte[] DataVersion { get; private set; }
    }
}
