/*
 * Answers asynchronously, with cancellation, whether a feature toggle identified by its slug is
 * enabled.
 */
using System.Threading;
using System.Threading.Tasks;

namespace Octopus.FeatureToggles
{
    public interface IOctopusFeatureToggleSource
    {
        Task<bool> IsEnabled(OctopusFeatureToggle toggle, CancellationToken cancellationToken);
    }
}
