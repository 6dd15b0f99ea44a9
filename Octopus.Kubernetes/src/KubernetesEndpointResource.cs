using Octopus.Server.Extensibility.Sashimi.Server.Contracts.Endpoints;

namespace Octopus.Kubernetes
{
    /// <summary>
    /// A Kubernetes cluster target as the API shows it; <see cref="EndpointWithMultipleAuthenticationResolver"/>
    /// reads its authentication from JSON.
    /// </summary>
    public class KubernetesEndpointResource : EndpointResource
    {
        public string ClusterCertificate { get; set; }
        public string ClusterCertificatePath { get; set; }
        public string ClusterUrl { get; set; }
        public string Namespace { get; set; }
        public string SkipTlsVerification { get; set; }
        public string ProxyId { get; set; }
        public string DefaultWorkerPoolId { get; set; }
        public string ContainerOptions { get; set; }
        public DeploymentActionContainerResource Container { get; set; }
        public IEndpointWithMultipleAuthenticationResource Authentication { get; set; }
    }
}
