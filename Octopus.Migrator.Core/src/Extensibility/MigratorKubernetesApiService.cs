/*
 * Implements IKubernetesApiService by reporting the non-primary Git dependency support toggle as
 * disabled, returning false on every call without using the cancellation token.
 */
using System.Threading;
using System.Threading.Tasks;
using Octopus.Kubernetes;

namespace Octopus.Migrator.Core.Extensibility
{
    public class MigratorKubernetesApiService : IKubernetesApiService
    {
        public async Task<bool> IsNonPrimaryGitDependencySupportFeatureToggleEnabled(CancellationToken cancellationToken)
        {
            return await Task.FromResult(false);
        }
    }
}
