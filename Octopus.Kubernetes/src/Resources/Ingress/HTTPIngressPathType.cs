namespace Octopus.Kubernetes.Resources.Ingress
{
    /// <summary>
    /// Path Type for IngressBackend. See = "HTTPingressPath.pathType"
    /// </summary>
    public static class HTTPIngressPathType
    {
        /// <summary>
        /// Spelled exactly as the Kubernetes Ingress pathType values, including case.
        /// </summary>
        public const string ImplementationSpecific = "ImplementationSpecific";
        public const string Exact = "Exact";
        public const string Prefix = "Prefix";
    }
}
