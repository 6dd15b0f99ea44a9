namespace Octopus.FeatureToggles
{
    /// <summary>
    /// A toggle set only by an environment variable named after the toggle's class, with the
    /// prefix "OCTOPUS__FeatureToggles__" (e.g. OCTOPUS__FeatureToggles__MyFeatureToggle=false);
    /// unset or blank gives <see cref="FeatureToggle.DefaultValue"/>.
    /// </summary>
    public abstract class EnvironmentVariableOnlyFeatureToggle : FeatureToggle
    {
        public string EnvironmentVariableName => $"OCTOPUS__FeatureToggles__{GetType().Name}";

        public bool IsEnabled => EnvironmentVariables.TryGetOrDefault(EnvironmentVariableName, DefaultValue);
    }
}
