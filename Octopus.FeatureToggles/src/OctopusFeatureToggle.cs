using System.Threading;
using System.Threading.Tasks;

namespace Octopus.FeatureToggles
{
    /// <summary>
    /// A toggle known to the feature toggle service by its slug; its state is read from the source
    /// on each call.
    /// </summary>
    public abstract class OctopusFeatureToggle : FeatureToggle
    {
        readonly IOctopusFeatureToggleSource source;

        protected OctopusFeatureToggle(IOctopusFeatureToggleSource source)
        {
            this.source = source;
        }

        public abstract string Slug { get; }

        public Task<bool> IsEnabled(CancellationToken cancellationToken) => source.IsEnabled(this, cancellationToken);
    }
}
