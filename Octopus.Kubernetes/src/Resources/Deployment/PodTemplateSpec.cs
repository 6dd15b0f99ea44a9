/*
 * Pairs pod metadata with a pod spec, both plain auto-properties with no emptiness filtering.
 */
namespace Octopus.Kubernetes.Resources.Deployment
{
    class PodTemplateSpec
    {
        public ObjectMeta? Metadata { get; set; }
        public PodSpec? Spec { get; set; }
    }
}
