/*
 * Describes a persistent volume claim with a settable API version that defaults to "v1" and a
 * fixed kind. The Metadata and Spec getters return null for a missing or empty child, so HasValues
 * is true only when one of them holds data.
 */
using YamlDotNet.Serialization;

namespace Octopus.Kubernetes.Resources.Deployment
{
    class PersistentVolumeClaim : IHasValue
    {
        public string ApiVersion { get; set; } = "v1";
        public string Kind => "PersistentVolumeClaim";
        ObjectMeta? metadata;

        public ObjectMeta? Metadata
        {
            get => metadata?.HasValues() is null or false ? null : metadata;
            set => metadata = value;
        }

        PersistentVolumeClaimSpec? spec;

        public PersistentVolumeClaimSpec? Spec
        {
            get => spec?.HasValues() is null or false ? null : spec;
            set => spec = value;
        }

        public bool HasValues() => Metadata is not null || Spec is not null;
    }
}
