/*
 * Kubernetes Namespace manifest shape with a fixed kind, default apiVersion v1 and optional
 * metadata.
 */
namespace Octopus.Kubernetes.Resources.Namespace
{
    internal class Namespace
    {
        public string ApiVersion { get; set; } = "v1";
        public string Kind => "Namespace";
        public ObjectMeta? Metadata { get; set; }
    }
}
