using System.Threading;
using System.Threading.Tasks;

namespace Octopus.Kubernetes
{
    /// <summary>
    /// What the Kubernetes parts ask of the server's Kubernetes API host.
    /// </summary>
    public interface IKubernetesApiService
    {
        Task<bool> IsNonPrimaryGitDependencySupportFeatureToggleEnabled(CancellationToken cancellationToken);
    }
}
