namespace Octopus.Server.Extensibility.Metadata
{
    /// <summary>
    /// When a setting applies, in terms of another setting's value.
    /// </summary>
    public class PropertyApplicability
    {
        public PropertyApplicability(PropertyApplicabilityMode mode, string dependsOnPropertyName)
        {
            Mode = mode;
            DependsOnPropertyName = dependsOnPropertyName;
        }

        public PropertyApplicabilityMode Mode { get; }
        public string DependsOnPropertyName { get; }
        public object? DependsOnPropertyValue { get; set; }
    }
}
