/*
 * Persisted record pairing a JsonPatchId with a JSON patch that holds sensitive values.
 * DataVersion is the row version set up in KubernetesJsonPatchEntityTypeConfiguration.
 */
using Octopus.Data.Model;
using Octopus.Server.MessageContracts.Features.Kubernetes;
using Octopus.Server.MessageContracts.Features.Kubernetes.KubernetesTinyTypes;

namespace Octopus.Observability.Models
{
    public class KubernetesJsonPatch: IId<JsonPatchId>, ICanBePersisted
    {
        public KubernetesJsonPatch(JsonPatchId id, JsonPatchWithSensitiveValues jsonPatch)
        {
            Id = id;
            JsonPatch = jsonPatch;
        }
        
        public JsonPatchId Id { get; private set; }
        public JsonPatchWithSensitiveValues JsonPatch { get; private set; }
        /// <summary>
        /// Not set by the constructor; per the entity configuration it is a row version.
        /// </summary>
        public byte[] DataVersion { get; private set; }
    }
}
