namespace Octopus.Kubernetes
{
    /// <summary>
    /// Interface that represents endpoint resources with multiple authentication options.
    /// </summary>
    public interface IEndpointWithMultipleAuthenticationResource
    {
        /// <summary>
        /// Shares its name with IKubernetesAuthentication.AuthenticationType, but the two
        /// interfaces are unrelated.
        /// </summary>
        string AuthenticationType { get; }
    }
}
