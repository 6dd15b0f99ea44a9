namespace Octopus.FeatureToggles
{
    /// <summary>
    /// A toggle that holds for the whole server instance; its state comes from the source.
    /// </summary>
    public abstract class InstanceFeatureToggle : FeatureToggle
    {
        readonly IInstanceFeatureToggleSource source;

        protected InstanceFeatureToggle(IInstanceFeatureToggleSource source)
        {
            this.source = source;
        }

        public bool IsEnabled => source.IsEnabled(this);
    }
}
